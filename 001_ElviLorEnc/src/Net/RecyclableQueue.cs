/*
 * Gives a concurrent object queue that can be reused: recycling empties it and returns it through
 * the pool handle it was built with.
 */
using DotNetty.Common;
using DotNetty.Common.Internal;

namespace ElviLor.Enc.Net;

/// <summary>
/// Recyclable queue.
/// </summary>
internal sealed class RecyclableQueue : CompatibleConcurrentQueue<object>
{
    private readonly ThreadLocalPool.Handle handle;

    internal RecyclableQueue(ThreadLocalPool.Handle handle)
    {
        this.handle = handle;
    }

    public void Recycle()
    {
        ((DotNetty.Common.Internal.IQueue<object>)this).Clear();
        // Clearing comes first so the queue goes back empty; a null handle skips the release.
        this.handle?.Release(this);
    }
}
