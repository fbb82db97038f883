/*
 * Disposable queue whose handlers register and unregister by instance or name; items enter through
 * Post or an awaited SendAsync.
 */
namespace ElviLor.Enc.Net;

public interface IAsyncBufferedQueue<T> : IDisposable
{
    void RegisterHandler(IItemHandler<T> handler);

    void UnregisterHandler(IItemHandler<T> handler);

    void UnregisterHandler(string name);

    bool Post(T item);

    Task<bool> SendAsync(T item);
}
