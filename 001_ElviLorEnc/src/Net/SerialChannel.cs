/*
 * Bridges a System.IO.Ports.SerialPort into the channel model of AbstractChannel. DoRegister
 * builds and opens the port from the configuration and sets the Open and Active flags, while
 * DoClose and DoDeregister unhook the DataReceived handler and close the port. Reading is event
 * driven: DoBeginRead only marks a read as wanted, and each DataReceived event runs the nested
 * unsafe's FinishRead on the event loop. FinishRead drains the port through DoReadBytes into
 * pipeline reads and then marks the next read. Writes reach the port through DoWriteBytes, both
 * from the unsafe's WriteAsync and from DoWrite over the outbound buffer.
 */
using System.Buffers;
using System.IO.Ports;
using System.Runtime.InteropServices;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net;

public class SerialChannel : AbstractChannel, ISerialChannel
{
    private static readonly IInternalLogger Logger = InternalLoggerFactory.GetInstance<SerialChannel>();

    /// <summary>
    /// One shared delegate for the hop onto the event loop: it casts its state back to the unsafe
    /// and calls FinishRead. Each DataReceived event passes the unsafe as state instead of
    /// allocating a closure, and a null state makes the delegate do nothing.
    /// </summary>
    private static readonly Action<object?> ReadCallbackAction = u => ((ISerialChannelUnsafe?)u)?.FinishRead();

    protected SerialPort? serialPort;

    /// <summary>
    /// Created in each constructor with this channel as owner and returned by Configuration;
    /// DoRegister reads every port setting from it.
    /// </summary>
    private readonly ISerialChannelConfiguration config;
    public override ChannelType ChannelType => ChannelType.Serial;

    /// <summary>
    /// Builds a channel with no parent; no port exists until DoRegister runs.
    /// </summary>
    public SerialChannel() : base(null)
    {
        config = new DefaultSerialChannelConfiguration(this);
    }

    public SerialChannel(IChannel parent) : base(parent)
    {
        config = new DefaultSerialChannelConfiguration(this);
    }

    public override ISerialChannelConfiguration Configuration => config;

    public SerialPort? SerialPort => serialPort;

    /// <summary>
    /// Before any port exists this reports true, so a fresh channel counts as open; afterwards it
    /// follows the port's IsOpen, for example false once DoClose has closed it.
    /// </summary>
    public override bool Open => serialPort?.IsOpen ?? true;

    /// <summary>
    /// Overrides the base factory for the unsafe; the Unsafe property below casts _channelUnsafe
    /// back to ISerialChannelUnsafe, which holds because this override creates a
    /// SerialChannelUnsafe.
    /// </summary>
    protected override ISerialChannelUnsafe NewUnsafe0()
    {
        return new SerialChannelUnsafe(this);
    }

    protected ISerialChannelUnsafe Unsafe => (ISerialChannelUnsafe)_channelUnsafe;

    /// <summary>
    /// Lets code in the same assembly reach the protected ClearReadPending.
    /// </summary>
    internal void ClearReadPending0()
    {
        ClearReadPending();
    }
    /// <summary>
    /// Closes the port only when TryResetState reports Open and then Active as reset and a port
    /// exists; the &amp;&amp; chain runs each step only after the previous one returned true. The
    /// handler is removed before Close so this channel stops receiving that port's events.
    /// </summary>
    protected override void DoClose()
    {
        if (TryResetState(StateFlags.Open) && TryResetState(StateFlags.Active) && serialPort != null)
        {
            serialPort.DataReceived -= SerialPort_DataReceived;
            serialPort.Close();
        }
    }

    /// <summary>
    /// Returns early, leaving no port, when there is no configuration or the port name is null or
    /// empty. A port left from an earlier registration is closed first through DoDeregister, so
    /// registering again replaces it.
    /// </summary>
    protected override void DoRegister()
    {
        if (Configuration == null)
        {
            return;
        }
        if (serialPort != null)
        {
            DoDeregister();
        }
        var portName = Configuration.PortName;
        if(string.IsNullOrEmpty(portName))
        {
            return;
        }
        var baudRate = Configuration.BaudRate;
        var dataBits = Configuration.DataBits;
        var parityBit = Configuration.ParityBit;
        var stopBit = Configuration.StopBits;
        // SerialPort's constructor takes parity before data bits, unlike the order the settings
        // are read above.
        serialPort = new SerialPort(portName, baudRate, parityBit, dataBits, stopBit);
        serialPort.DtrEnable = Configuration.DTR;
        serialPort.RtsEnable = Configuration.RTS;
        // SerialPort treats both timeouts as milliseconds.
        serialPort.ReadTimeout = Configuration.ReadTimeout;
        serialPort.WriteTimeout = Configuration.WriteTimeout;

        // Open runs before the handler is attached and the flags are set, so if it throws (for
        // example because the port is busy or absent) the exception propagates and the channel is
        // not marked Open or Active.
        serialPort.Open();
        serialPort.DataReceived += SerialPort_DataReceived;
        SetState(StateFlags.Open);
        SetState(StateFlags.Active);
    }

    /// <summary>
    /// SerialPort raises DataReceived on a thread of its own. The read therefore runs inline only
    /// when that thread is already the event loop, and is queued onto the loop otherwise. With no
    /// event loop the event goes unhandled, since IsEventLoop falls back to false and Execute is
    /// skipped.
    /// </summary>
    private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        if (EventLoop?.IsEventLoop ?? false)
        {
            Unsafe.FinishRead();
        }
        else
        {
            EventLoop?.Execute(ReadCallbackAction, Unsafe);
        }
    }

    protected override void DoDeregister()
    {
        DoClose();
    }

    /// <summary>
    /// Sends every readable byte in one blocking SerialPort.Write, which throws TimeoutException
    /// past WriteTimeout, then advances the reader index by that count. Example: ArrayOffset 0,
    /// ReaderIndex 4 and 10 readable bytes write array positions 4 to 13, move ReaderIndex to 14
    /// and return 10; a null buffer returns -1.
    /// </summary>
    protected int DoWriteBytes(IByteBuffer? buf)
    {
        if (buf == null)
        {
            return -1;
        }
        if (!buf.HasArray)
        {
            throw new NotImplementedException("Only IByteBuffer implementations backed by array are supported.");
        }
        SerialPort?.Write(buf.Array, buf.ArrayOffset + buf.ReaderIndex, buf.ReadableBytes);
        var sent = buf.ReadableBytes;
        if (sent > 0)
        {
            buf.SetReaderIndex(buf.ReaderIndex + sent);
        }
        return sent;
    }
    /// <summary>
    /// Handles only the outbound buffer's current message per call. An empty byte buffer is removed
    /// without touching the port; otherwise the buffer is written whole, its byte count is taken
    /// off the outbound buffer and the entry is removed. A current message that is not a byte
    /// buffer stays in place.
    /// </summary>
    protected override void DoWrite(ChannelOutboundBuffer input)
    {
        if (input == null)
        {
            return;
        }
        var current = input?.Current;
        if (current == null)
        {
            return;
        }
        var buf = current as IByteBuffer;

        if (buf != null)
        {
            if (buf.ReadableBytes == 0)
            {
                input?.Remove();
                return;
            }
            var done = false;
            long writtenBytes = DoWriteBytes(buf);

            if (!buf.IsReadable())
            {
                done = true;
            }

            input?.RemoveBytes(writtenBytes);
            if (done)
            {
                input?.Remove();
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
    }
    /// <summary>
    /// Marks a read as wanted; the port's DataReceived event runs FinishRead, so the loop thread
    /// never waits on the port here.
    /// </summary>
    protected void DoBeginRead()
    {
        // With input shut down or the port closed, neither ReadPending nor ReadScheduled is set.
        if (_inputShutdown)
        {
            return;
        }
        if (!Open)
        {
            return;
        }
        // ReadPending makes FinishRead mark another read once it finishes; ReadScheduled is
        // cleared again at the start of each FinishRead.
        ReadPending = true;
        SetState(StateFlags.ReadScheduled);
    }

    /// <summary>
    /// Reads what the port holds, at most the writable tail of the buffer, without waiting, and
    /// advances the writer index by the count; returns -1 for a null buffer or a missing port.
    /// </summary>
    protected int DoReadBytes(IByteBuffer? byteBuffer)
    {
        if (byteBuffer == null)
        {
            return -1;
        }
        if (!byteBuffer.HasArray)
        {
            throw new NotImplementedException("Only IByteBuffer implementations backed by array are supported.");
        }
        // Requests no more than both the buffer's free room and the bytes already waiting.
        // Example: with 256 writable bytes and 40 waiting, 40 are requested; if 40 arrive,
        // WriterIndex moves from 0 to 40 and 40 is returned.
        var receivedBytes = serialPort?.Read(byteBuffer.Array, byteBuffer.ArrayOffset + byteBuffer.WriterIndex, Math.Min(byteBuffer.WritableBytes, serialPort.BytesToRead)) ?? -1;

        byteBuffer.SetWriterIndex(byteBuffer.WriterIndex + receivedBytes);

        return receivedBytes;
    }

    /// <summary>
    /// Asks the pipeline for a read and returns this channel so calls can chain.
    /// </summary>
    public IChannel Read()
    {
        _pipeline.Read();
        return this;
    }

    /// <summary>
    /// Disposing only closes the port, through DoDeregister and the DoClose path it calls.
    /// </summary>
    public void Dispose()
    {
        DoDeregister();
    }

    /// <summary>
    /// Event-loop side of the channel: direct writes, read scheduling, and FinishRead, which the
    /// DataReceived handler runs to turn waiting port bytes into pipeline reads.
    /// </summary>
    private sealed class SerialChannelUnsafe(SerialChannel channel) :
        AbstractUnsafe(channel),
        ISerialChannelUnsafe
    {

        /// <summary>
        /// Casts the base _channel back to SerialChannel for access to its protected members.
        /// </summary>
        private SerialChannel Channel => (SerialChannel)_channel;

        /// <summary>
        /// Writes byte buffers straight to the port, bypassing the outbound buffer, and releases the
        /// message; the task completes when the write returns and faults when it throws or the
        /// message is no byte buffer.
        /// </summary>
        public override Task WriteAsync(object? msg)
        {
            // Ownership of msg passes to this method: the closed-channel return, the
            // filter-failure return and the finally block below each release the message they hold
            // once.
            if (Channel == null)
            {
                _ = ReferenceCountUtil.Release(msg);
                return TaskEx.FromException(new ClosedChannelException());
            }

            try
            {
                msg = Channel.FilterOutboundMessage(msg);
            }
            catch (Exception e)
            {
                _ = ReferenceCountUtil.Release(msg);
                return TaskEx.FromException(e);
            }

            try
            {
                switch (msg)
                {
                    case IByteBuffer bytes:
                        Channel.DoWriteBytes(bytes);
                        break;
                    default:
                        throw new NotSupportedException("Only IByteBuffer messages are supported.");
                }
                return TaskEx.Completed;
            }
            catch (Exception e)
            {
                return TaskEx.FromException(e);
            }
            finally
            {
                // Runs after the write returns or throws, so the buffer is released whether or not
                // the write succeeded; DoWriteBytes is done with the array by this point.
                _ = ReferenceCountUtil.Release(msg);
            }
        }
        /// <summary>
        /// Must run on the event loop, and skips an inactive channel. If DoBeginRead throws, the
        /// exception is queued to the pipeline with InvokeLater while the close starts at once, so
        /// handlers see the error after the close has begun.
        /// </summary>
        public void BeginRead()
        {
            AssertEventLoop();

            if (Channel == null || !Channel.Active)
            {
                return;
            }

            try
            {
                Channel.DoBeginRead();
            }
            catch (Exception e)
            {
                InvokeLater(() =>
                {
                    Channel._pipeline.FireExceptionCaught(e);
                });
                Util.CloseSafe(this);
            }
        }

        /// <summary>
        /// Delivers any bytes read before the failure first, or releases an empty buffer instead.
        /// It then ends the read batch with ReadComplete and FireChannelReadComplete. Only after
        /// that does it raise the exception and, when close is set, close the channel, so handlers
        /// get partial data before the error.
        /// </summary>
        private void HandleReadException(IChannelPipeline? pipeline, IByteBuffer? byteBuf, Exception cause, bool close, IReceiveByteBufAllocatorHandle allocHandle)
        {
            if (byteBuf != null)
            {
                if (byteBuf.IsReadable())
                {
                    if (Channel != null)
                    {
                        Channel.ReadPending = false;
                    }
                    if (pipeline != null)
                    {
                        pipeline.FireChannelRead(byteBuf);
                    }
                }
                else
                {
                    byteBuf.Release();
                }
            }

            if (allocHandle != null)
            {
                allocHandle.ReadComplete();
            }
            if (pipeline != null)
            {
                pipeline.FireChannelReadComplete();
            }
            if (pipeline != null)
            {
                pipeline.FireExceptionCaught(cause);
            }
            if (close)
            {
                Util.CloseSafe(this);
            }
        }
        /// <summary>
        /// Skipped while WriteScheduled is set; FinishWrite clears that flag before calling here,
        /// so its flush goes through.
        /// </summary>
        protected override void Flush0()
        {
            if (IsFlushPending())
            {
                return;
            }
            base.Flush0();
        }

        /// <summary>
        /// Runs on the event loop for each DataReceived event. ResetState clears ReadScheduled, and
        /// the returned state must still hold Active or nothing is read. The loop allocates a
        /// buffer, fills it from the port and fires it down the pipeline until ContinueReading says
        /// stop or a read returns no bytes. Example: with 300 bytes waiting and 256-byte buffers,
        /// it reads 256, then 44 if the handle lets reading go on, then calls ReadComplete and
        /// fires one FireChannelReadComplete.
        /// </summary>
        public void FinishRead()
        {
            if (Channel == null)
            {
                return;
            }
            if ((Channel.ResetState(StateFlags.ReadScheduled) & StateFlags.Active) == 0)
            {
                return;
            }
            var config = Channel?.Configuration;
            var pipeline = Channel?.Pipeline;
            var allocator = config?.Allocator;
            var allocHandle = RecvBufAllocHandle;
            // Without a receive-buffer handle no read can be sized, so the event is ignored; this
            // check also makes the null-forgiving use in the catch below hold.
            if (allocHandle == null)
            {
                return;
            }
            allocHandle?.Reset(config);
            IByteBuffer? byteBuf = null;
            bool close = false;

            try
            {
                do
                {
                    byteBuf = allocHandle?.Allocate(allocator);
                    if (allocHandle == null)
                    {
                        break;
                    }
                    int? count = Channel?.DoReadBytes(byteBuf);
                    allocHandle.LastBytesRead = count ?? 0;
                    // A count of 0 ends the batch without closing; only a negative count, which
                    // DoReadBytes gives for a null buffer or a missing port, sets close. The
                    // unused buffer is released either way.
                    if (allocHandle.LastBytesRead <= 0)
                    {
                        // nothing was read.If the read was signaled close the channel.
                        if (byteBuf != null)
                        {
                            byteBuf.Release();
                        }
                        byteBuf = null;
                        close = allocHandle.LastBytesRead < 0;
                        break;
                    }

                    // Each filled buffer counts as one message for the handle and then belongs to
                    // the pipeline; nulling byteBuf afterwards keeps the catch path from firing or
                    // releasing it a second time.
                    allocHandle.IncMessagesRead(1);
                    if (Channel != null)
                    {
                        Channel.ReadPending = false;
                    }
                    pipeline?.FireChannelRead(byteBuf);

                    byteBuf = null;
                }
                while (allocHandle.ContinueReading());

                allocHandle?.ReadComplete();
                pipeline?.FireChannelReadComplete();
            }
            catch (Exception t)
            {
                // A port that fails to read (e.g. the device is gone) closes the channel.
                close = true;
                // close is already true here, so HandleReadException closes the channel after
                // reporting; allocHandle was checked for null above.
                HandleReadException(pipeline, byteBuf, t, close, allocHandle!);
            }
            finally
            {
                // Unless closing, a new read is marked when one is still pending or auto-read is
                // on; the next DataReceived event runs it.
                if (!close)
                {
                    if (Channel.ReadPending || (config != null && config.AutoRead))
                    {
                        Channel.DoBeginRead();
                    }
                }
            }
        }
        /// <summary>
        /// Clears WriteScheduled, takes the sent bytes off the outbound buffer, then flushes again.
        /// If removing the bytes throws, the channel is closed with a ClosedChannelException
        /// carrying the cause before the flush runs.
        /// </summary>
        private void FinishWrite(int sent)
        {
            Channel?.TryResetState(StateFlags.WriteScheduled);
            var outboundBuffer = OutboundBuffer;
            try
            {
                if (sent > 0)
                {
                    outboundBuffer?.RemoveBytes(sent);
                }
            }
            catch (Exception cause)
            {
                Util.CompleteChannelCloseTaskSafely(_channel, CloseAsync(new ClosedChannelException("Failed to write", cause), false));
            }
            Flush0();
        }

        /// <summary>
        /// True while WriteScheduled is set; false when there is no channel.
        /// </summary>
        private bool IsFlushPending()
        {
            return Channel?.IsInState(StateFlags.WriteScheduled) ?? false;
        }

        /// <summary>
        /// Exposes the inherited receive-buffer handle through the IReadableUnsafe interface.
        /// </summary>
        IReceiveByteBufAllocatorHandle? IReadableUnsafe.RecvBufAllocHandle => RecvBufAllocHandle;
    }

    /// <summary>
    /// Adds FinishRead to the unsafe contract so the DataReceived handler and the shared callback
    /// can start a read through the Unsafe property.
    /// </summary>
    protected interface ISerialChannelUnsafe : IChannelUnsafe, IReadableUnsafe
    {
        void FinishRead();
    }


}
