/*
 * Fluent builder for a SerialTransport: each With call sets a group of serial port options and
 * returns the builder for chaining before Build.
 */
using System.IO.Ports;
using System.Text;

namespace ElviLor.Enc.Net;

public interface ISerialBuilder
{
    ISerialBuilder WithPortName(string portName);

    ISerialBuilder WithBaudRate(int baudRate);

    ISerialBuilder WithHardwareControl(bool dtr = false, bool rts = false, bool breakState = false);

    /// <summary>
    /// The defaults give the common 8-N-1 frame: eight data bits, no parity, one stop bit.
    /// </summary>
    ISerialBuilder WithDataFormat(int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One);

    ISerialBuilder WithTimingControl(int writeTimeout = SerialPort.InfiniteTimeout, int readTimeout = SerialPort.InfiniteTimeout);

    ISerialBuilder WithBufferSizes(int readBufferSize = 4096, int writeBufferSize = 2048);

    ISerialBuilder WithHandshake(Handshake handshake = Handshake.None);

    ISerialBuilder WithEncoding(Encoding encoding = null);
    
    SerialTransport Build();
}
