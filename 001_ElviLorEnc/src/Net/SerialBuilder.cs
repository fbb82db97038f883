/*
 * Collects serial port settings through chained With* calls, each validating its input and
 * returning the same builder. Build then turns them into a SerialPort, wraps it in a
 * SerialTransport and opens it. Fields start at the values used when a With* call is skipped: 9600
 * baud, 8 data bits, no parity, one stop bit, no handshake and infinite timeouts. Build either
 * returns an opened transport or disposes it and rethrows, so a caller never receives a transport
 * whose Open failed.
 */
using System;
using System.IO.Ports;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// SerialTransport 인스턴스를 생성하기 위한 빌더 클래스입니다.
    /// </summary>
    public class SerialBuilder : ISerialBuilder
    {
        /// <summary>
        /// Every field below is read only by Build, so With* calls may come in any order and a
        /// later call overwrites an earlier one.
        /// </summary>
        private string _portName = "COM1";
        private int _baudRate = 9600;
        private int _dataBits = 8;
        private bool _dtr = false;
        private bool _rts = false;
        private bool _breakState = false;
        private Parity _parity = Parity.None;
        private StopBits _stopBits = StopBits.One;
        private int _writeTimeout = SerialPort.InfiniteTimeout;
        private int _readTimeout = SerialPort.InfiniteTimeout;
        private int _readBufferSize = 4096;
        private int _writeBufferSize = 2048;
        private Handshake _handshake = Handshake.None;
        private System.Text.Encoding? _encoding = null;

        /// <summary>
        /// 빌더의 새 인스턴스를 생성합니다.
        /// </summary>
        /// <returns>빌더의 새 인스턴스</returns>
        public static ISerialBuilder Create()
        {
            // Each call returns a separate builder, so settings made for one transport do not
            // carry over to the next.
            return new SerialBuilder();
        }

        /// <inheritdoc/>
        public ISerialBuilder WithBaudRate(int baudRate)
        {
            // The value returned by BaudRateValidator.Validate is what gets stored, not the raw
            // argument.
            _baudRate = BaudRateValidator.Validate(baudRate);
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithHardwareControl(bool dtr = false, bool rts = false, bool breakState = false)
        {
            _dtr = dtr;
            _rts = rts;
            _breakState = breakState;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithDataFormat(int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One)
        {
            // Only the data bit count is validated here; parity and stop bits are enum values
            // passed straight to SerialPort.
            _dataBits = DataBitsValidator.Validate(dataBits);
            _parity = parity;
            _stopBits = stopBits;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithPortName(string portName)
        {
            // Whitespace-only names such as "  " are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(portName))
            {
                throw new ArgumentException("포트 이름이 비어 있습니다.", nameof(portName));
            }

            _portName = portName;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithTimingControl(int writeTimeout = SerialPort.InfiniteTimeout, int readTimeout = SerialPort.InfiniteTimeout)
        {
            // SerialPort.InfiniteTimeout is -1, so -1 means wait forever, 0 or more is a limit in
            // milliseconds, and -2 throws.
            if (writeTimeout < SerialPort.InfiniteTimeout)
            {
                throw new ArgumentOutOfRangeException(nameof(writeTimeout), writeTimeout,
                    "타임아웃은 -1(무한 대기) 이상이어야 합니다.");
            }
            if (readTimeout < SerialPort.InfiniteTimeout)
            {
                throw new ArgumentOutOfRangeException(nameof(readTimeout), readTimeout,
                    "타임아웃은 -1(무한 대기) 이상이어야 합니다.");
            }

            _writeTimeout = writeTimeout;
            _readTimeout = readTimeout;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithBufferSizes(int readBufferSize = 4096, int writeBufferSize = 2048)
        {
            // Zero is rejected as well as negative sizes, so WithBufferSizes(0) throws.
            if (readBufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(readBufferSize), readBufferSize,
                    "버퍼 크기는 0보다 커야 합니다.");
            }
            if (writeBufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(writeBufferSize), writeBufferSize,
                    "버퍼 크기는 0보다 커야 합니다.");
            }

            _readBufferSize = readBufferSize;
            _writeBufferSize = writeBufferSize;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithHandshake(Handshake handshake = Handshake.None)
        {
            _handshake = handshake;
            return this;
        }

        /// <inheritdoc/>
        public ISerialBuilder WithEncoding(System.Text.Encoding? encoding = null)
        {
            _encoding = encoding;
            return this;
        }

        /// <inheritdoc/>
        public SerialTransport Build()
        {
            // 1. SerialPort 객체 생성
            var serialPort = new SerialPort(_portName, _baudRate, _parity, _dataBits, _stopBits)
            {
                DtrEnable = _dtr,
                RtsEnable = _rts,
                ReadTimeout = _readTimeout,
                WriteTimeout = _writeTimeout,
                Handshake = _handshake,
                ReadBufferSize = _readBufferSize,
                WriteBufferSize = _writeBufferSize
            };
            // Assigned only when set, so a null encoding leaves SerialPort's own default in place.
            if (_encoding != null) {
                serialPort.Encoding = _encoding;
            }

            // 2. Transport 객체 생성
            var transport = new SerialTransport(serialPort);

            // 3. Transport 시작 및 예외 처리
            try
            {
                // This goes through SerialTransport.Open, which opens the port and moves the
                // transport to its active state.
                transport.Open();

                // Break 상태가 설정된 경우 추가 적용
                if (_breakState)
                {
                    // Set only after Open because SerialPort throws InvalidOperationException when
                    // BreakState is changed on a closed port.
                    serialPort.BreakState = true;
                }

                return transport;
            }
            catch
            {
                // Any failure, including one from the break assignment, disposes the transport
                // before the original exception is rethrown.
                transport.Dispose();
                throw;
            }
        }
    }
}
