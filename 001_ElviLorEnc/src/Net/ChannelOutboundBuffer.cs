namespace ElviLor.Enc.Net;

/// <summary>
/// Messages written to a channel and not yet sent. <see cref="AddFlush"/> marks every message
/// added so far as ready; <see cref="Current"/> is the first ready one.
/// </summary>
public sealed class ChannelOutboundBuffer
{
    private readonly object _sync = new();
    private readonly Queue<(object Message, TaskCompletionSource Promise)> _unflushed = new();
    private readonly Queue<(object Message, TaskCompletionSource Promise)> _flushed = new();

    public object? Current
    {
        get { lock (_sync) return _flushed.TryPeek(out var entry) ? entry.Message : null; }
    }

    public void AddMessage(object message, TaskCompletionSource promise)
    {
        lock (_sync) _unflushed.Enqueue((message, promise));
    }

    public void AddFlush()
    {
        lock (_sync)
        {
            while (_unflushed.TryDequeue(out var entry))
                _flushed.Enqueue(entry);
        }
    }

    /// <summary>Removes the current message, releases it and completes its write.</summary>
    public bool Remove() => Remove(null);

    /// <summary>As <see cref="Remove()"/>, but the write fails with the cause when one is given.</summary>
    public bool Remove(Exception? cause)
    {
        (object Message, TaskCompletionSource Promise) entry;
        lock (_sync)
        {
            if (!_flushed.TryDequeue(out entry)) return false;
        }

        ReferenceCountUtil.Release(entry.Message);
        if (cause is null) entry.Promise.TrySetResult();
        else entry.Promise.TrySetException(cause);
        return true;
    }

    /// <summary>
    /// Reports bytes of the current message as written. The writer advances the message itself
    /// and removes it when done, so nothing is kept per byte.
    /// </summary>
    public void RemoveBytes(long writtenBytes)
    {
    }

    /// <summary>Fails and releases every message still held, flushed or not.</summary>
    public void FailAll(Exception cause)
    {
        AddFlush();
        while (Remove(cause)) { }
    }
}
