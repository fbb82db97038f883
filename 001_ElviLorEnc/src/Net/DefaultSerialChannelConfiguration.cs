/*
 * Holds the settings for one serial channel and exposes them through the generic channel-option
 * calls. GetOption and SetOption map each SerialChannelOptions key to a property. Each property
 * has a private setter, so outside code can change settings only through SetOption. Every setter
 * returns early when the new value equals the stored one. PortName, BaudRate, DataBits and
 * WaitTime also check the value, or pass it through a validator, and can throw. Options not
 * handled here fall through to the base configuration.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ElviLor.Enc.Net
{
    public class DefaultSerialChannelConfiguration : DefaultChannelConfiguration, ISerialChannelConfiguration
    {
        /// <summary>
        /// Queried again on each access, so the default port and the PortName check both see the
        /// ports present at that moment.
        /// </summary>
        private static IEnumerable<string> InstalledPortNames => SerialPort.GetPortNames();

        /// <summary>
        /// Chosen once per instance at construction: the first listed port, or "COM1" when the list
        /// is empty.
        /// </summary>
        private string _portName = InstalledPortNames.FirstOrDefault() ?? "COM1";


        private bool _dtr = false;
        private bool _rts = false;

        /// <summary>
        /// These starting values are set directly by field initializers and never pass through
        /// BaudRateValidator or DataBitsValidator.
        /// </summary>
        private int _baudRate = 9600;
        private int _dataBits = 8;

        private Parity _parity = Parity.None;
        /// <summary>
        /// StopBits.One is the starting value; SerialPort rejects None.
        /// </summary>
        private StopBits _stopBits = StopBits.One;

        /// <summary>
        /// The default of 8 lies inside the 5 to 8 range that the WaitTime setter enforces.
        /// </summary>
        private int _waitTime = 8;
        private int _readTimeout = 500;
        private int _writeTimeout = 500;

        public DefaultSerialChannelConfiguration(IChannel channel)
            : base(channel)
        {
        }

        public DefaultSerialChannelConfiguration(IChannel channel, IRecvByteBufAllocator allocator)
            : base(channel, allocator)
        {
        }

        /// <summary>
        /// Serial keys are tested before the base configuration, so a serial option is answered
        /// from this class's fields. Each value goes through object before the cast to T, because T
        /// is unconstrained and the compiler allows no direct cast.
        /// </summary>
        public override T GetOption<T>(ChannelOption<T> option)
        {
            if (SerialChannelOptions.PortName.Equals(option)) {
                return (T)(object)PortName;
            }
            if (SerialChannelOptions.DTR.Equals(option))
            {
                return (T)(object)DTR;
            }
            if (SerialChannelOptions.RTS.Equals(option))
            {
                return (T)(object)RTS;
            }
            if (SerialChannelOptions.BaudRate.Equals(option))
            {
                return (T)(object)BaudRate;
            }
            if (SerialChannelOptions.DataBits.Equals(option))
            {
                return (T)(object)DataBits;
            }
            if (SerialChannelOptions.ParityBit.Equals(option))
            {
                return (T)(object)ParityBit;
            }
            if (SerialChannelOptions.StopBits.Equals(option))
            {
                return (T)(object)StopBits;
            }
            if (SerialChannelOptions.WaitTime.Equals(option))
            {
                return (T)(object)WaitTime;
            }
            if (SerialChannelOptions.ReadTimeout.Equals(option)) {
                return (T)(object)ReadTimeout;
            }
            if (SerialChannelOptions.WriteTimeout.Equals(option))
            {
                return (T)(object)WriteTimeout;
            }

            // Any other key is answered by the base configuration.
            return base.GetOption(option);
        }

        /// <summary>
        /// Unlike GetOption, this asks the base configuration first and tries the serial keys only
        /// when the base does not take the option. True means the option was stored or already held
        /// that value; false means no key matched.
        /// </summary>
        public override bool SetOption<T>(ChannelOption<T> option, T value)
        {
            if (base.SetOption(option, value)) {
                return true;
            }
            
            // Boxing once lets each branch unbox to its property's own type. A value of another
            // type for a matched key throws InvalidCastException.
            var objValue = (object)value;
            if (SerialChannelOptions.PortName.Equals(option)) {
                PortName = (string)objValue;
                return true;
            }
            if (SerialChannelOptions.DTR.Equals(option))
            {
                DTR = (bool)objValue;
                return true;
            }
            if (SerialChannelOptions.RTS.Equals(option))
            {
                RTS = (bool)objValue;
                return true;
            }
            if (SerialChannelOptions.BaudRate.Equals(option))
            {
                BaudRate = (int)objValue;
                return true;
            }
            if (SerialChannelOptions.DataBits.Equals(option))
            {
                DataBits = (int)objValue;
                return true;
            }
            if (SerialChannelOptions.ParityBit.Equals(option))
            {
                ParityBit = (Parity)objValue;
                return true;
            }
            if (SerialChannelOptions.StopBits.Equals(option))
            {
                StopBits = (StopBits)objValue;
                return true;
            }
            if (SerialChannelOptions.WaitTime.Equals(option))
            {
                WaitTime = (int)objValue;
                return true;
            }            
            if (SerialChannelOptions.ReadTimeout.Equals(option))
            {
                ReadTimeout = (int)objValue;
                return true;
            }
            if (SerialChannelOptions.WriteTimeout.Equals(option))
            {
                WriteTimeout = (int)objValue;
                return true;
            }
            // An unmatched key leaves every field unchanged.
            return false;
        }

        public string PortName
        {
            get => _portName;

            private set {
                if (Equals(value, _portName))
                {
                    return;
                }

                // Only ports that exist when the setter runs are accepted: a listed port, or a
                // device path (the list leaves out pseudo-terminals and links). Setting the current
                // value again returns early, before this check.
                if (!InstalledPortNames.Contains(value) && !File.Exists(value)) {
                    // The exception leaves _portName as it was and propagates out of SetOption to
                    // its caller.
                    throw new ArgumentOutOfRangeException(nameof(PortName), "Serial Port Out Of Range");
                }
                _portName = value;
            }
        }

        /// <summary>
        /// A plain flag with no range check; the setter only skips a value equal to the current
        /// one.
        /// </summary>
        public bool DTR
        {
            get => _dtr;

            private set
            {
                if (Equals(value, _dtr))
                {
                    return;
                }
                _dtr = value;
            }
        }

        public bool RTS
        {
            get => _rts;

            private set
            {
                if (Equals(value, _rts))
                {
                    return;
                }
                _rts = value;
            }
        }
        public int BaudRate
        {
            get => _baudRate;

            private set
            {
                // Whatever the validator returns, not the raw input, is compared and stored. If
                // the validator throws, the current rate stays in place.
                value = BaudRateValidator.Validate(value);
                if (Equals(value, _baudRate))
                {
                    return;
                }
                _baudRate = value;
            }
        }

        public int DataBits
        {
            get => _dataBits;

            private set
            {
                // As with BaudRate, the validated value is what gets compared and stored.
                value = DataBitsValidator.Validate(value);
                if (Equals(value, _dataBits))
                {
                    return;
                }
                _dataBits = value;
            }
        }
        public Parity ParityBit
        {
            get => _parity;

            private set
            {
                if (Equals(value, _dataBits))
                {
                    return;
                }

                _parity = value;
            }
        }
        public StopBits StopBits
        {
            get => _stopBits;

            private set
            {
                if (Equals(value, _stopBits))
                {
                    return;
                }
                _stopBits = value;
            }
        }

        public int WaitTime
        {
            get => _waitTime;

             private set
            {
                // Because equality is tested first, setting the current value returns before the
                // range test runs.
                if (Equals(value, _waitTime))
                {
                    return;
                }
                // Accepted values are 5, 6, 7 and 8. For example, 4 or 9 throws and the stored
                // value is kept.
                if (value < 5 || value > 8) {
                    throw new ArgumentOutOfRangeException(nameof(WaitTime), "WaitTime Out Of Range");
                }
                _waitTime = value;
            }
        }
        /// <summary>
        /// No range check here: any int, including zero or a negative number, is stored as given.
        /// </summary>
        public int ReadTimeout
        {
            get => _readTimeout;

            private set
            {
                if (Equals(value, _readTimeout))
                {
                    return;
                }
                _readTimeout = value;
            }
        }
        /// <summary>
        /// Like ReadTimeout, this stores any int without a check.
        /// </summary>
        public int WriteTimeout
        {
            get => _writeTimeout;

            private set
            {
                if (Equals(value, _writeTimeout))
                {
                    return;
                }
                _writeTimeout = value;
            }
        }
    }
}
