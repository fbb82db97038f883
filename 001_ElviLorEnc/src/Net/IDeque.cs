/*
 * Adds removal from the tail to a queue.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElviLor.Enc.Net;

public interface IDeque<T> : IQueue<T>
{
    /// <summary>
    /// MaybeNullWhen(false) means item may be null whenever the method returns false.
    /// </summary>
    bool TryDequeueLast([MaybeNullWhen(false)] out T item);
}
