namespace ElviLor.Enc.Net;

/// <summary>
/// Represents an event argument that supports asynchronous completion, buffer assignment, and resource cleanup.
/// </summary>
/// <remarks>
/// Implementations of this interface are typically used in event-driven or asynchronous I/O patterns, where each
/// event argument instance encapsulates a discrete operation. This interface enables reuse of event argument objects
/// across multiple operations, reducing allocations and improving performance in scenarios such as network or file I/O.
/// Always call Dispose() after completing an operation to ensure proper resource cleanup and avoid memory leaks.
/// </remarks>
public interface IEventArg : IDisposable
{
    /// <summary>
    /// Carries caller state across the asynchronous operation.
    /// </summary>
    object UserToken { get; set; }

    /// <summary>
    /// Produces the completion source that Complete signals.
    /// </summary>
    TaskCompletionSource<bool> InitializeTaskCompletionSource();

    /// <summary>
    /// The assigned buffer is what Validate later checks.
    /// </summary>
    void SetBuffer(Memory<byte> memory);

    void Complete();

    /// <summary>
    /// Validates whether the buffer has been properly assigned.
    /// </summary>
    void Validate();

    /// <summary>
    /// Resets the state of the event argument, allowing it to be reused for another operation.
    /// </summary>
    /// <remarks>
    /// This method is automatically called by the pooling system when returning the event argument to the pool.
    /// Calling <see cref="Reset"/> at other times may override the reset behavior in <see cref="Dispose"/>,
    /// potentially leading to unexpected behavior.
    /// </remarks>
    void Reset();
}
