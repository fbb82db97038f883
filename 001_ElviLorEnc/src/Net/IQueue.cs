using System.Diagnostics.CodeAnalysis;

namespace ElviLor.Enc.Net;

/// <summary>
/// Try-pattern queue. Operations report success as bool, and an out item may be null when false is
/// returned.
/// </summary>
public interface IQueue<T>
{
    /// <summary>
    /// Enqueue
    /// </summary>
    bool TryEnqueue(T item);

    /// <summary>
    /// Dequeue
    /// </summary>
    bool TryDequeue([MaybeNullWhen(false)] out T item);

    /// <summary>
    /// Peek
    /// </summary>
    bool TryPeek([MaybeNullWhen(false)] out T item);


    /// <summary>
    /// Count
    /// </summary>
    int Count { get; }

    /// <summary>
    /// IsEmpty
    /// </summary>
    bool IsEmpty { get; }

    /// <summary>
    /// Clear
    /// </summary>
    void Clear();
}
