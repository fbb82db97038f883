/*
 * Defines typed option keys for serial-port settings, and two validators that pass a value through
 * only when it is in a fixed supported list, substituting a default otherwise.
 */
using System.IO.Ports;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// Only static keys live here; each is created once through ChannelOption.ValueOf with its
    /// name, and each key's value type fixes what can be stored under it, such as Parity or
    /// StopBits from System.IO.Ports.
    /// </summary>
    public class SerialChannelOptions(int id, string name) : ChannelOption(id, name)
    {
        /// <summary>
        /// Option keys for port settings.
        /// </summary>
        public static readonly ChannelOption<string> PortName = ChannelOption.ValueOf<string>("SERIAL_PORT_NAME");
        public static readonly ChannelOption<bool> DTR = ChannelOption.ValueOf<bool>("SERIAL_DTR");
        public static readonly ChannelOption<bool> RTS = ChannelOption.ValueOf<bool>("SERIAL_RTS");
        public static readonly ChannelOption<int> BaudRate = ChannelOption.ValueOf<int>("SERIAL_BAUD_RATE");
        public static readonly ChannelOption<int> DataBits = ChannelOption.ValueOf<int>("SERIAL_DATA_BITS");
        public static readonly ChannelOption<Parity> ParityBit = ChannelOption.ValueOf<Parity>("SERIAL_PARITY_BIT");
        public static readonly ChannelOption<StopBits> StopBits = ChannelOption.ValueOf<StopBits>("SERIAL_STOP_BITS");
        public static readonly ChannelOption<int> WaitTime = ChannelOption.ValueOf<int>("SERIAL_WAIT_TIME");
        public static readonly ChannelOption<int> ReadTimeout = ChannelOption.ValueOf<int>("SERIAL_READ_TIMEOUT");
        public static readonly ChannelOption<int> WriteTimeout = ChannelOption.ValueOf<int>("SERIAL_WRITE_TIMEOUT");
    }

    public static class BaudRateValidator
    {
        private static readonly int[] supportedBaudRates = { 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
        private static readonly int defaultBaudRate = 9600;

        /// <summary>
        /// Exact-match search over the list that never throws: Validate(115200) returns 115200,
        /// while Validate(14400) or a negative value returns 9600.
        /// </summary>
        public static int Validate(int value)
        {
            foreach (var baudRate in supportedBaudRates)
            {
                if (value == baudRate)
                {
                    return baudRate;
                }
            }
            return defaultBaudRate;
        }
    }

    public static class DataBitsValidator
    {
        private static readonly int[] supportedDataBits = { 5, 6, 7, 8 };
        private static readonly int defaultDataBits = 8;

        /// <summary>
        /// Same scheme for data bits: Validate(7) returns 7, while Validate(9) or Validate(0)
        /// returns 8.
        /// </summary>
        public static int Validate(int value)
        {
            foreach (var dataBits in supportedDataBits)
            {
                if (value == dataBits)
                {
                    return dataBits;
                }
            }
            return defaultDataBits;
        }
    }
}
