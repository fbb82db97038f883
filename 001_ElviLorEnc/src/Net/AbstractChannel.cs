/*
 * Gives channels an id, a pipeline, an event loop registration, lock-guarded state flags and a
 * close completion. Public operations pass through to the pipeline, while registration, queued
 * writes, flush and close go through the nested unsafe. The unsafe runs registration and
 * deregistration on the event loop, queues writes in a ChannelOutboundBuffer until a flush hands
 * them to DoWrite, and closes once. Subclasses supply the unsafe, the configuration, Open, DoClose
 * and DoWrite.
 */
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// Base of channels that do their own I/O (serial, DDS): id, pipeline, event loop registration,
/// state flags and close. The I/O itself goes through the nested <see cref="AbstractUnsafe"/>.
/// </summary>
public abstract class AbstractChannel : IChannel
{
    private static readonly ILogger Logger = DefaultLoggerFactory.CreateLogger<AbstractChannel>();

    [Flags]
    protected enum StateFlags
    {
        /// <summary>
        /// Flags combine bitwise, e.g. Open | Active is 9.
        /// </summary>
        Open = 1 << 0,
        ReadScheduled = 1 << 1,
        WriteScheduled = 1 << 2,
        Active = 1 << 3
    }

    protected readonly DefaultChannelPipeline _pipeline;
    protected readonly IChannelUnsafe _channelUnsafe;
    /// <summary>
    /// Read without the lock, but SetState and ResetState modify it under _stateSync so concurrent
    /// read-modify-write steps do not lose bits.
    /// </summary>
    protected volatile StateFlags _state;
    protected volatile bool _inputShutdown;

    private readonly object _stateSync = new();
    /// <summary>
    /// Continuations run asynchronously, so code awaiting CloseCompletion does not run inline on
    /// the thread that completes the close.
    /// </summary>
    private readonly TaskCompletionSource _closeCompletion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private volatile IEventLoop? _eventLoop;
    private volatile bool _registered;

    protected AbstractChannel(IChannel? parent)
    {
        // A null parent is allowed, and Parent then returns null despite its non-nullable type.
        Parent = parent!;
        Id = DefaultChannelId.NewInstance();
        // Called from the base constructor, so the override runs before the subclass constructor
        // body, and before _pipeline is set.
        _channelUnsafe = NewUnsafe0();
        _pipeline = new DefaultChannelPipeline(this);
    }

    public IChannelId Id { get; }

    public IChannel Parent { get; }

    public abstract ChannelType ChannelType { get; }

    public abstract bool Open { get; }

    public virtual bool Active => IsInState(StateFlags.Active);

    public bool Registered => _registered;

    /// <summary>
    /// Null until RegisterAsync assigns the loop.
    /// </summary>
    public IEventLoop EventLoop => _eventLoop!;

    public abstract IChannelConfiguration Configuration { get; }

    public IByteBufferAllocator Allocator => Configuration.Allocator;

    public virtual bool IsWritable => Active;

    public virtual ChannelMetadata Metadata { get; } = new(false);

    public IChannelUnsafe Unsafe => _channelUnsafe;

    public IChannelPipeline Pipeline => _pipeline;

    public Task CloseCompletion => _closeCompletion.Task;

    protected bool ReadPending { get; set; }

    protected void ClearReadPending() => ReadPending = false;

    protected abstract IChannelUnsafe NewUnsafe0();

    #region State

    /// <summary>
    /// True only when every given flag is set: with state Open (1), IsInState(Open | Active) tests
    /// 1 &amp; 9 == 9 and fails.
    /// </summary>
    protected bool IsInState(StateFlags state) => (_state & state) == state;

    protected void SetState(StateFlags state)
    {
        lock (_stateSync) _state |= state;
    }

    /// <summary>Clears the flags and returns the state before.</summary>
    protected StateFlags ResetState(StateFlags state)
    {
        lock (_stateSync)
        {
            var old = _state;
            // With state 9, clearing Active (8) leaves 1 and returns 9.
            _state = old & ~state;
            return old;
        }
    }

    /// <summary>Clears the flags and tells whether any of them was set.</summary>
    protected bool TryResetState(StateFlags state) => (ResetState(state) & state) != 0;

    #endregion

    #region I/O hooks

    /// <summary>Runs on the event loop when the channel registers.</summary>
    protected virtual void DoRegister()
    {
    }

    /// <summary>Runs on the event loop when the channel deregisters.</summary>
    protected virtual void DoDeregister()
    {
    }

    protected abstract void DoClose();

    /// <summary>Writes what it can of the flushed messages, removing each one written.</summary>
    protected abstract void DoWrite(ChannelOutboundBuffer input);

    /// <summary>Lets a channel turn or refuse a message before it is queued; the default keeps it.</summary>
    protected virtual object FilterOutboundMessage(object message) => message;

    #endregion

    public Task RegisterAsync(IEventLoop eventLoop) => _channelUnsafe.RegisterAsync(eventLoop);

    public Task DeregisterAsync() => _pipeline.DeregisterAsync();

    public Task StartAsync() => _pipeline.StartAsync();

    public Task StopAsync() => _pipeline.StopAsync();

    public virtual Task CloseAsync() => _pipeline.CloseAsync();

    /// <summary>
    /// Does nothing when the unsafe is not an IClosableUnsafe.
    /// </summary>
    public void CloseForcibly() => (_channelUnsafe as IClosableUnsafe)?.CloseForcibly();

    public IChannel Flush()
    {
        _pipeline.Flush();
        return this;
    }

    public Task WriteAsync(object message) => _pipeline.WriteAsync(message);

    public Task WriteAndFlushAsync(object message) => _pipeline.WriteAndFlushAsync(message);

    /// <summary>
    /// The same instance compares as 0 without consulting the ids.
    /// </summary>
    public int CompareTo(IChannel? other) => ReferenceEquals(this, other) ? 0 : Id.CompareTo(other?.Id!);

    public override string ToString() => $"[id: 0x{Id.AsShortText()}, {ChannelType}]";

    /// <summary>
    /// The channel's I/O: registration, the outbound buffer and flush, close. Work that touches
    /// the channel runs on its event loop.
    /// </summary>
    protected abstract class AbstractUnsafe : IChannelUnsafe, IClosableUnsafe
    {
        protected readonly AbstractChannel _channel;
        private readonly ChannelOutboundBuffer _outboundBuffer = new();
        private IReceiveByteBufAllocatorHandle? _recvHandle;
        private bool _neverRegistered = true;
        private int _closed;

        protected AbstractUnsafe(AbstractChannel channel)
        {
            _channel = channel;
        }

        public ChannelOutboundBuffer OutboundBuffer => _outboundBuffer;

        /// <summary>
        /// Created on first use from the configuration's allocator, then reused.
        /// </summary>
        public IReceiveByteBufAllocatorHandle RecvBufAllocHandle
            => _recvHandle ??= _channel.Configuration.RecvByteBufAllocator.NewHandle();

        protected void AssertEventLoop()
        {
        }

        protected void InvokeLater(Action action) => _channel._eventLoop!.InvokeLater(action);

        public Task RegisterAsync(IEventLoop eventLoop)
        {
            ArgumentNullException.ThrowIfNull(eventLoop);
            // A second registration gets a faulted task instead of an exception.
            if (_channel._registered)
                return TaskEx.FromException(new InvalidOperationException("registered to an event loop already"));

            // Assigned before InvokeLater, which reads this field to find the loop.
            _channel._eventLoop = eventLoop;
            var promise = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            InvokeLater(() => Register0(promise));
            return promise.Task;
        }

        private void Register0(TaskCompletionSource promise)
        {
            try
            {
                // Captured before DoRegister; if DoRegister throws, _neverRegistered stays true
                // and a later registration still counts as the first.
                var firstRegistration = _neverRegistered;
                _channel.DoRegister();
                _neverRegistered = false;
                _channel._registered = true;
                // The promise completes before ChannelRegistered fires, and its awaiters run
                // asynchronously, not inside this call.
                Util.SafeSetSuccess(promise, Logger);
                _channel._pipeline.FireChannelRegistered();
                // The first registration of an active channel tells the pipeline; a later one
                // resumes reading.
                if (_channel.Active)
                {
                    // Reading resumes only when this unsafe also implements IReadableUnsafe.
                    if (firstRegistration) _channel._pipeline.FireChannelActive();
                    else if (_channel.Configuration.AutoRead) (this as IReadableUnsafe)?.BeginRead();
                }
            }
            catch (Exception ex)
            {
                // The channel is forcibly closed and the caller's task fails with the cause.
                CloseForcibly();
                Util.SafeSetFailure(promise, ex, Logger);
            }
        }

        public Task DeregisterAsync()
        {
            // An unregistered channel gets a completed task at once.
            if (!_channel._registered) return TaskEx.Completed;

            var promise = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            InvokeLater(() =>
            {
                try
                {
                    _channel.DoDeregister();
                    // Rechecked on the loop, so when two deregistrations are queued only the first
                    // fires ChannelUnregistered.
                    if (_channel._registered)
                    {
                        _channel._registered = false;
                        _channel._pipeline.FireChannelUnregistered();
                    }
                    Util.SafeSetSuccess(promise, Logger);
                }
                catch (Exception ex)
                {
                    Util.SafeSetFailure(promise, ex, Logger);
                }
            });
            return promise.Task;
        }

        /// <summary>Queues the message; it is written on the next flush.</summary>
        public virtual Task WriteAsync(object message)
        {
            // After close the message is released and the write fails with ClosedChannelException.
            if (_closed != 0)
            {
                ReferenceCountUtil.Release(message);
                return TaskEx.FromException(new ClosedChannelException());
            }

            try
            {
                // If the filter throws, the variable still holds the original message, which is
                // then released.
                message = _channel.FilterOutboundMessage(message);
            }
            catch (Exception ex)
            {
                ReferenceCountUtil.Release(message);
                return TaskEx.FromException(ex);
            }

            var promise = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The task completes only when a later flush writes the message and the buffer removes
            // it.
            _outboundBuffer.AddMessage(message, promise);
            return promise.Task;
        }

        public void Flush()
        {
            // Everything written so far becomes ready before Flush0 tries to write it.
            _outboundBuffer.AddFlush();
            Flush0();
        }

        /// <summary>Writes the flushed messages until none is left or the channel writes no more.</summary>
        protected virtual void Flush0()
        {
            object? current;
            while ((current = _outboundBuffer.Current) != null)
            {
                try
                {
                    // Each pass lets DoWrite write and remove as many ready messages as it can.
                    _channel.DoWrite(_outboundBuffer);
                }
                catch (Exception ex)
                {
                    // A throwing write removes the current message, fails its task with the
                    // exception, and the loop moves on to the next.
                    _outboundBuffer.Remove(ex);
                    continue;
                }
                // No progress means stop: with A, B and C ready, DoWrite removes A and B, C
                // becomes current and is tried; if C is still current afterwards, it waits for the
                // next flush.
                if (ReferenceEquals(current, _outboundBuffer.Current)) break;
            }
        }

        public Task CloseAsync() => CloseAsync(new ClosedChannelException(), true);

        /// <summary>
        /// Closes once: the channel's DoClose, then the queued writes fail with the cause; the
        /// pipeline hears ChannelInactive when the channel was active and <paramref name="notify"/> is set.
        /// </summary>
        protected Task CloseAsync(Exception cause, bool notify)
        {
            // Only the first caller closes; later callers get the same CloseCompletion.
            if (Interlocked.Exchange(ref _closed, 1) != 0) return _channel.CloseCompletion;

            // Read before DoClose and checked again after it, so ChannelInactive fires only when
            // this close made the channel inactive.
            var wasActive = _channel.Active;
            try
            {
                _channel.DoClose();
                _channel._closeCompletion.TrySetResult();
            }
            catch (Exception ex)
            {
                // CloseCompletion completes even when DoClose throws, carrying its exception.
                _channel._closeCompletion.TrySetException(ex);
            }
            // Runs whatever DoClose did, failing flushed and unflushed writes alike.
            _outboundBuffer.FailAll(cause);

            if (notify && wasActive && !_channel.Active && _channel._registered)
                InvokeLater(() => _channel._pipeline.FireChannelInactive());
            // Deregistration is started but not awaited.
            if (_channel._registered) DeregisterAsync();
            return _channel.CloseCompletion;
        }

        public void CloseForcibly()
        {
            // Unlike CloseAsync it neither sets the closed mark nor fails queued writes nor
            // completes CloseCompletion; a failure is logged, not thrown.
            try { _channel.DoClose(); }
            catch (Exception ex) { Logger.LogWarning(ex, "Failed to close {Channel} forcibly", _channel); }
        }
    }
}
