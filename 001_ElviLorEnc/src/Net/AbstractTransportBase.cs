using System.Collections.Concurrent;
using System.Reactive.Disposables;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ElviLor.Enc.Net;

/// <summary>
/// State, channel attachment, event firing and clean-up shared by every transport. Events reach
/// the attached channel's pipeline on the channel's event loop; without a channel they run inline.
/// </summary>
public abstract class AbstractTransport : ITransport, ITransportInternal, IClosable, IDisposable
{
    private int _state;
    private int _closed;
    private int _disposed;
    private readonly TaskCompletionSource _closeCompletion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public event Action<ITransport>? Active;
    public event Action<ITransport>? Inactive;
    public event Action<ITransport, Exception>? ExceptionCaught;
    public event Action<ITransport, object>? UserEventTriggered;
    public event Action<ITransport, IReadOnlyRentedBuffer<byte>>? RawDataReceived;
    public event Action<ITransport, object>? DataReceived;
    public event Action<ITransport>? ReadCompleted;
    public event Action<ITransport>? WritabilityChanged;

    /// <summary>Identifies the transport, e.g. as the client id of a server.</summary>
    public string Key { get; } = Guid.NewGuid().ToString("N");

    public ILogger Logger { get; set; } = NullLogger.Instance;

    protected static ILogger CreateLogger(string categoryName) => DefaultLoggerFactory.CreateLogger(categoryName);

    /// <summary>Disposed with the transport.</summary>
    protected CompositeDisposable Token { get; } = new();

    public void AddCleanUpTask(IDisposable cleanUp) => Token.Add(cleanUp);

    protected void WriteLog(string message, LogLevel level = LogLevel.Information)
        => Logger.Log(level, default, message, null, static (m, _) => m);

    protected void WriteExceptionLog(string message, Exception exception)
        => Logger.Log(LogLevel.Error, default, message, exception, static (m, _) => m);

    #region State

    public TransportState State => (TransportState)Volatile.Read(ref _state);

    public virtual bool IsOpen => IsInState(TransportState.Open);

    public virtual bool IsActive => IsInState(TransportState.Active);

    public virtual bool IsWritable => IsActive;

    public virtual bool AutoRead => true;

    public abstract ChannelType TransportChannelType { get; }

    protected bool IsInState(TransportState state) => (State & state) == state;

    protected void SetState(TransportState state) => Interlocked.Or(ref _state, (int)state);

    /// <summary>Clears the flags and returns the state before.</summary>
    protected TransportState ResetState(TransportState state) => (TransportState)Interlocked.And(ref _state, ~(int)state);

    /// <summary>Sets the flags only when none of them is set yet.</summary>
    protected bool TrySetState(TransportState state)
    {
        while (true)
        {
            var old = Volatile.Read(ref _state);
            if ((old & (int)state) != 0) return false;
            if (Interlocked.CompareExchange(ref _state, old | (int)state, old) == old) return true;
        }
    }

    /// <summary>Clears the flags and tells whether any of them was set.</summary>
    protected bool TryResetState(TransportState state) => (ResetState(state) & state) != 0;

    #endregion

    #region Channel

    public IChannel? TransportChannel { get; private set; }

    IChannel ITransport.Channel => TransportChannel!;

    protected IChannelPipeline? Pipeline => TransportChannel?.Pipeline;

    protected IEventLoop? EventLoop => TransportChannel?.EventLoop;

    void ITransportInternal.AttachChannel(IChannel channel) => TransportChannel = channel;

    void ITransportInternal.DetachChannel(IChannel channel)
    {
        if (TransportChannel == channel) TransportChannel = null;
    }

    void ITransportInternal.BeginRead(int readSize) => BeginReadInternal(readSize);

    void ITransportInternal.Flush() => FlushInternal();

    protected abstract void BeginReadInternal(int readSize = -1);

    protected abstract void FlushInternal();

    public abstract void Write(object sample);

    public void Write<TSample>(TSample sample) where TSample : class, IEquatable<TSample> => Write((object)sample);

    public abstract void Read(int readSize = -1);

    #endregion

    #region Events

    /// <summary>Runs the action on the channel's event loop, or inline when there is none or already on it.</summary>
    protected void InvokeTransportContext(Action action) => Operation.InvokeLater(EventLoop!, action);

    /// <summary>Hands a completed operation to its callback on the loop, inline when the loop is null.</summary>
    protected static void DoOperation(IEventLoop? eventLoop, object instance, IEventArg operation, Action<object, object> callback)
    {
        if (eventLoop == null) callback(instance, operation);
        else eventLoop.Execute(callback, instance, operation);
    }

    /// <summary>
    /// Only a channel registered before this call hears ChannelActive from here; one that registers
    /// later, even from an Active handler, fires it itself when it registers.
    /// </summary>
    protected void FireActive()
    {
        var registered = TransportChannel is { Registered: true } channel ? channel : null;
        InvokeTransportContext(() =>
        {
            Active?.Invoke(this);
            registered?.Pipeline.FireChannelActive();
        });
    }

    protected void FireInactive() => InvokeTransportContext(() =>
    {
        Inactive?.Invoke(this);
        Pipeline?.FireChannelInactive();
    });

    protected void FireExceptionCaught(Exception exception) => InvokeTransportContext(() =>
    {
        ExceptionCaught?.Invoke(this, exception);
        Pipeline?.FireExceptionCaught(exception);
    });

    protected void FireUserEventTriggered(object evt) => InvokeTransportContext(() =>
    {
        UserEventTriggered?.Invoke(this, evt);
        Pipeline?.FireUserEventTriggered(evt);
    });

    /// <summary>The pipeline owns the buffer; without one it is released after the event.</summary>
    protected void FireRawDataReceived(IReadOnlyRentedBuffer<byte> data) => InvokeTransportContext(() =>
    {
        RawDataReceived?.Invoke(this, data);
        if (Pipeline is { } pipeline) pipeline.FireChannelRead(data);
        else data.Release();
    });

    protected void FireDataReceived(object data) => InvokeTransportContext(() =>
    {
        DataReceived?.Invoke(this, data);
        Pipeline?.FireChannelRead(data);
    });

    protected void FireReadCompleted() => InvokeTransportContext(() =>
    {
        ReadCompleted?.Invoke(this);
        Pipeline?.FireChannelReadComplete();
    });

    protected void FireWritabilityChanged() => InvokeTransportContext(() =>
    {
        WritabilityChanged?.Invoke(this);
        Pipeline?.FireChannelWritabilityChanged();
    });

    #endregion

    #region Close and dispose

    bool IClosable.Open => IsOpen;

    public Task CloseCompletion => _closeCompletion.Task;

    /// <summary>Closes once: clears Open and Active, runs Close0 and fires Inactive if it was active.</summary>
    public void Close()
    {
        if (Interlocked.Exchange(ref _closed, 1) != 0) return;
        var wasActive = (ResetState(TransportState.Open | TransportState.Active) & TransportState.Active) != 0;
        try { Close0(); }
        catch (Exception ex) { WriteExceptionLog($"Close failed: {ex.Message}", ex); }
        _closeCompletion.TrySetResult();
        if (wasActive) FireInactive();
    }

    protected virtual void Close0()
    {
    }

    public Task CloseAsync()
    {
        Close();
        return CloseCompletion;
    }

    public void CloseForcibly() => Close();

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        Dispose0();
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose0() => Token.Dispose();

    #endregion
}

/// <summary>A fixed-size pool of reusable operation arguments.</summary>
public sealed class EventArgsPool(int capacity)
{
    private readonly ConcurrentBag<IEventArg> _items = [];

    /// <returns>A pooled item, or null when the pool is empty.</returns>
    public T? Pop<T>() where T : class, IEventArg
        => _items.TryTake(out var item) ? item as T : null;

    /// <summary>Resets the item and keeps it, or disposes it when the pool is full.</summary>
    public void Push(IEventArg item)
    {
        item.Reset();
        if (_items.Count < capacity) _items.Add(item);
        else item.Dispose();
    }

    public void Clear()
    {
        while (_items.TryTake(out var item)) item.Dispose();
    }
}

/// <summary>A client connection a server transport accepted, handed to its channel's pipeline.</summary>
public sealed record AcceptedTransport(IChannel Parent, ITransport Transport);
