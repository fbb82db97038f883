/*
 * Disposable queue of T items with handlers removed by instance or name; Post returns a bool
 * directly, SendAsync through a task.
 */
namespace ElviLor.Enc.Net.Utilities.Queue {
    using System;
    using System.Threading.Tasks;

    public interface IAsyncBufferedQueue<T> : IDisposable {
        void AddHandler(IItemHandler<T> handler);
        void RemoveHandler(IItemHandler<T> handler);
        void RemoveHandler(string name);
        bool Post(T item);
        Task<bool> SendAsync(T item);
    }
}
