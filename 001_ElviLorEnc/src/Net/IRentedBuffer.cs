using System.Buffers;

namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a pooled byte buffer with reference counting and memory management capabilities.
/// </summary>
/// <typeparam name="T">The type of elements in the buffer</typeparam>
/// <remarks>
/// Implement this interface to create pooled buffers compatible with reference counting systems.
/// This abstraction allows buffer implementations to be switched without changing dependent code.
/// </remarks>
public interface IRentedBuffer<T> : IReferenceCounted
{
    /// <summary>
    /// Gets the total capacity of the buffer in bytes.
    /// </summary>
    /// <remarks>
    /// Capacity represents the allocated memory size, not the amount of valid data.
    /// Use <see cref="WriterIndex"/> and <see cref="ReaderIndex"/> to determine valid data regions.
    /// </remarks>
    int Capacity { get; }

    /// <summary>
    /// Gets the current read position in the buffer.
    /// </summary>
    int ReaderIndex { get; }

    /// <summary>
    /// Gets the current write position in the buffer.
    /// </summary>
    int WriterIndex { get; }

    /// <summary>
    /// Gets a value indicating whether the buffer has been disposed.
    /// </summary>
    bool IsDisposed { get; }

    /// <summary>
    /// Sets the current read position in the buffer.
    /// </summary>
    /// <param name="readerIndex">The new reader index</param>
    bool SetReaderIndex(int readerIndex);

    /// <summary>
    /// Gets the value at the specified index in the buffer.
    /// </summary>
    /// <param name="index">The index to retrieve the value from</param>
    /// <returns>The value at the specified index</returns>
    T this[Index index] { get; }

    /// <summary>
    /// Advances the reader index by the specified count.
    /// </summary>
    /// <param name="count">The number of bytes to advance</param>
    void Advance(int count);

    /// <summary>
    /// Gets the underlying byte array segment containing buffer data.
    /// </summary>
    ArraySegment<T> ArraySegment { get; }
}
