/*
 * Moves bytes between a SerialPort stream and the transport's event loop. Open opens the port and
 * marks the transport active. ScheduledRead and ScheduledWrite start stream reads and writes, and
 * whether these finish at once or later, the result reaches FinishRead or FinishWrite through
 * DoOperation on EventLoop using the static callbacks at the end. FinishRead hands received bytes
 * to ReceiveChannel and asks for the next read, or closes on end of stream or error; FinishWrite
 * advances the sent buffer. SendBufferAsync drives one write operation at a time until its buffer
 * is drained.
 */
using Microsoft.Extensions.Logging;

using System.IO.Ports;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// 시리얼 포트 전송을 구현하는 클래스입니다.
    /// </summary>
    /// <remarks>
    /// 이 클래스는 시리얼 포트를 통한 데이터 송수신을 처리합니다.
    /// 비동기 작업을 지원하며 이벤트 기반 아키텍처를 사용합니다.
    /// </remarks>
    public class SerialTransport : AbstractTransport<SerialTransport>, ISerialTransport, ISerialTransportInternal
    {
        // 포트 이름, 전송률, 패리티, 데이터 비트, 스톱 비트 등의 설정
        private readonly SerialPort _serialPort;

        public SerialPort SerialPort => _serialPort;

        public override ChannelType TransportChannelType => ChannelType.Serial;

        /// <summary>
        /// Both sizes are read from the port itself, so they reflect whatever the builder or caller
        /// set on it.
        /// </summary>
        public override int SendBufferSize => _serialPort.WriteBufferSize;

        public override int ReadBufferSize => _serialPort.ReadBufferSize;

        /// <summary>
        /// 지정된 설정으로 시리얼 포트를 초기화합니다.
        /// </summary>
        /// <param name="portName">사용할 COM 포트 이름</param>
        /// <param name="baudRate">통신 속도(예: 9600, 115200 등)</param>
        /// <param name="dataBits">데이터 비트 수</param>
        /// <param name="parity">패리티 비트 설정</param>
        /// <param name="stopBits">정지 비트 설정</param>
        public SerialTransport(string portName = "COM1",
                                int baudRate = 9600,
                                int dataBits = 8,
                                Parity parity = Parity.None,
                                StopBits stopBits = StopBits.One)
            : this(new SerialPort(
                portName,
                baudRate,
                parity,
                dataBits,
                stopBits))
        {
        }

        /// <summary>
        /// 사전 구성된 SerialPort 인스턴스로 초기화합니다.
        /// </summary>
        /// <param name="serialPort">사용할 SerialPort 인스턴스</param>
        /// <exception cref="ArgumentNullException">serialPort가 null인 경우</exception>
        public SerialTransport(SerialPort serialPort)
            : base(null)
        {
            ArgumentNullException.ThrowIfNull(serialPort, nameof(serialPort));
            _serialPort = serialPort;
        }

        /// <summary>
        /// 시리얼 포트를 열고 데이터 전송을 시작합니다.
        /// </summary>
        /// <exception cref="InvalidOperationException">이미 열려 있는 경우</exception>
        public virtual void Open()
        {
            // A false result makes a repeated or concurrent Open return without touching the port.
            if (!TrySetState(TransportState.Open)) return; // 이미 Open Pending 되서 진행됨.
            try
            {
                // 시리얼 포트 열기
                _serialPort.Open();
                // 데이터 수신 준비(상태 전환)
                SetState(TransportState.Active);
                FireActive();
            }
            catch
            {
                // Clearing the Open flag lets a later Open retry, and the rethrown exception is
                // what SerialBuilder.Build relies on to dispose the transport.
                ResetState(TransportState.Open);
                throw;
            }
        }

        protected override async Task SendBufferAsync(IReadOnlyRentedBuffer<byte> buf)
        {
            // A closed port turns the send into a silent no-op rather than an error.
            if (!_serialPort.IsOpen)
            {
                return;
            }

            // The loop ends only when buf stops being readable, which depends on FinishWrite
            // advancing the buffer it finds in the operation's UserToken.
            while (buf.IsReadable)
            {
                var writeOp = PrepareWriteOperation(buf, () => new SerialEventArgs());

                // The source must exist before DoWrite, because the write can complete and be
                // reported before this method resumes.
                var tcs = writeOp.InitializeTaskCompletionSource();

                if (!DoWrite(writeOp))
                {
                    // The operation is handed back here so it is not lost when scheduling fails.
                    ReturnWriteOperation(writeOp);
                    throw new InvalidOperationException("쓰기 작업을 예약하지 못했습니다.");
                }

                // If the operation is completed with an exception, Complete faults this task and
                // the await rethrows it.
                await tcs.Task;
            }
        }

        /// <summary>
        /// 예약된 비동기 읽기 작업을 처리합니다.
        /// </summary>
        /// <param name="bufferSize">읽기 작업에 사용할 버퍼 크기 (기본값: 4096바이트)</param>
        protected override void ScheduledRead(int bufferSize = 4096)
        {
            if (!_serialPort.IsOpen)
            {
                // Clearing ReadScheduled when no read is started keeps the flag from staying set,
                // so a later read can still be scheduled.
                ResetState(TransportState.ReadScheduled);
                return;
            }

            SerialEventArgs? readOp = null;
            try
            {
                readOp = PrepareReadOperation(bufferSize, () => new SerialEventArgs());
                var task = _serialPort.BaseStream.ReadAsync(readOp.Memory, Cancellation.Token);
                // Fast path: a read that finished synchronously skips the async helper, and both
                // paths end in the same DoOperation dispatch.
                if (task.IsCompletedSuccessfully)
                {
                    readOp.SetBytesTransferred(task.Result);
                    DoOperation(EventLoop, this, readOp, ReadCallbackAction);
                }
                else
                {
                    // 비동기 완료 대기
                    CompleteReadAsync(task, readOp);
                }
            }
            catch (Exception ex)
            {
                // The operation is returned only if it was prepared; start-up errors are logged
                // and the transport is not closed.
                if (readOp != null) ReturnReadOperation(readOp);
                ResetState(TransportState.ReadScheduled);
                WriteExceptionLog("수신 시작 오류: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Errors are stored on the operation instead of being thrown, so FinishRead sees them
        /// through Validate; the callback is dispatched either way.
        /// </summary>
        private async Task CompleteReadAsync(ValueTask<int> task, SerialEventArgs readOp)
        {
            try
            {
                // 수신될 때까지 대기
                var nRecv = await task.ConfigureAwait(false);
                readOp.SetBytesTransferred(nRecv);
            }
            catch (Exception e)
            {
                readOp.SetException(e);
            }
            DoOperation(EventLoop, this, readOp, ReadCallbackAction);
        }

        /// <summary>
        /// Returns true once a write has started, and false when the port is closed, the argument
        /// is not a SerialEventArgs, or starting the write threw.
        /// </summary>
        protected override bool ScheduledWrite(IEventArg obj)
        {
            if (!_serialPort.IsOpen)
            {
                return false;
            }
            if (obj is SerialEventArgs writeOp)
            {
                try
                {
                    // 비동기 송신 작업 시작
                    var task = _serialPort.BaseStream.WriteAsync(writeOp.Memory, Cancellation.Token);

                    if (task.IsCompletedSuccessfully)
                    {
                        // The whole Memory length counts as sent, since a completed stream write
                        // accepts the entire slice.
                        writeOp.SetBytesTransferred(writeOp.Memory.Length);
                        DoOperation(EventLoop, this, writeOp, WriteCallbackAction);
                    }
                    else
                    {
                        // 비동기 완료 대기
                        CompleteWriteAsync(task, writeOp);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    WriteExceptionLog("[ScheduledWrite] 예외: " + ex.Message, ex);
                }
            }
            return false;
        }

        private async Task CompleteWriteAsync(ValueTask task, SerialEventArgs writeOp) {
            try
            {
                await task.ConfigureAwait(false);
                writeOp.SetBytesTransferred(writeOp.Memory.Length);
            }
            catch (Exception e)
            {
                writeOp.SetException(e);
            }
            DoOperation(EventLoop, this, writeOp, WriteCallbackAction);
        }

        /// <summary>
        /// Only closes the port; an IOException is logged rather than thrown, while other
        /// exceptions propagate.
        /// </summary>
        protected override void Close0()
        {
            try
            {
                _serialPort.Close();
            }
            catch (IOException ex)
            {
                WriteExceptionLog("포트 닫기 오류: " + ex.Message, ex);
            }
        }

        protected override void DoClose()
        {
            // Clearing Open and Active first means a read that finishes afterwards finds no Active
            // flag in FinishRead and just returns its operation.
            ResetState(TransportState.Open | TransportState.Active);

            try
            {
                _serialPort.Dispose();
            }
            catch (IOException ex)
            {
                WriteExceptionLog("포트 해제 오류: " + ex.Message, ex);
            }
        }

        void ISerialTransportInternal.FinishRead(IEventArg args)
        {
            if (args is not SerialEventArgs readOp)
            {
                return;
            }

            // 예약된 상태 취소
            var prev = ResetState(TransportState.ReadScheduled);

            // 닫힌 경우 자원 반납 후 종료
            if ((prev & TransportState.Active) == 0)
            {
                // The previous state shows whether the transport was still active; if it was not,
                // the read result is dropped and only the operation is returned.
                ReturnReadOperation(readOp);
                return;
            }

            // The finally block uses this flag to choose between closing and scheduling the next
            // read, and every path returns the operation first.
            var needClose = false;
            try
            {
                // Rethrows any exception stored by CompleteReadAsync, sending control to one of
                // the catch blocks below.
                readOp.Validate();

                // 데이터가 들어온 경우 처리(버퍼를 잘라 채널로 전달)
                if (readOp.BytesTransferred > 0)
                {
                    // Only the filled part is passed on: with a 4096-byte buffer and 10 bytes
                    // read, the range is [..10].
                    var buffer = RentedBuffer.Create<byte>(readOp.Memory[..readOp.BytesTransferred]);

                    // If the channel refuses the buffer, it is released here because no reader
                    // will take it.
                    if (!ReceiveChannel.Writer.TryWrite(buffer))
                    {
                        buffer.Release();
                    }
                }
                else
                {
                    // 수신 스트림 종료: 포트를 닫도록 플래그 설정
                    WriteLog("수신 스트림이 종료되어 포트를 닫습니다.", LogLevel.Warning);
                    // A zero-byte read is treated as end of stream, so the port is closed instead
                    // of read again.
                    needClose = true;
                }
                return;
            }
            catch (OperationCanceledException)
            {
                // 닫힌 경우 타임아웃 없이 빠르게 종료, 별도 처리 없이 조용히 리턴
                return;
            }
            catch (Exception e)
            {
                WriteExceptionLog("FinishRead에서 오류 발생: " + e.Message, e);
                needClose = true;
                return;
            }
            finally
            {
                ReturnReadOperation(readOp);

                if (needClose)
                {
                    Close();
                }
                else
                {
                    // 계속해서 읽기
                    if (ReadPending && AutoRead)
                    {
                        // Another read starts only while both ReadPending and AutoRead are true;
                        // the cancellation path also reaches this branch.
                        DoBeginRead(ReadBufferSize);
                    }
                }
            }
        }

        void ISerialTransportInternal.FinishWrite(IEventArg args)
        {
            if (args is not SerialEventArgs writeOp)
            {
                return;
            }

            try
            {
                writeOp.Validate();

                // 부분 송신 대비: 실제 송신된 바이트 수만큼 버퍼를 진행(advance)한다.
                if (writeOp.BytesTransferred > 0)
                {
                    // Only a rented buffer found in UserToken is advanced, and a failed write is
                    // logged without closing the transport.
                    if (writeOp.UserToken is IReadOnlyRentedBuffer<byte> buffer)
                    {
                        buffer.Advance(writeOp.BytesTransferred);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                WriteExceptionLog("FinishWrite에서 오류 발생: " + ex.Message, ex);
                return;
            }
            finally
            {
                // Runs on every path, so the WriteScheduled flag is cleared and the operation is
                // returned even after an error.
                ResetState(TransportState.WriteScheduled);
                ReturnWriteOperation(writeOp);
            }
        }

        // 내부에서 DoOperation으로 쓰임
        protected readonly static Action<object, object> ReadCallbackAction = (object u, object e) => {
            ((ISerialTransportInternal?)u)?.FinishRead((IEventArg)e);
        };

        /// <summary>
        /// Like ReadCallbackAction above, this casts the first argument to ISerialTransportInternal
        /// to reach the explicit FinishWrite implementation, and a null argument makes it do
        /// nothing.
        /// </summary>
        protected readonly static Action<object, object> WriteCallbackAction = (object u, object e) => {
            ((ISerialTransportInternal?)u)?.FinishWrite((IEventArg)e);
        };
    }
}
