using System.Buffers;

namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a read-only rented buffer that provides access to data without allowing modifications.
/// </summary>
/// <remarks>
/// This interface extends <see cref="IRentedBuffer{T}" /> and provides methods for:
/// - Reading data without modification
/// - Accessing buffer segments as read-only sequences
/// - Converting buffers to span representations
/// </remarks>
/// <typeparam name="T">The type of elements stored in the buffer</typeparam>
public interface IReadOnlyRentedBuffer<T> : IRentedBuffer<T>
{
    /// <summary>
    /// Gets a read-only memory view of the written data.
    /// </summary>
    ReadOnlyMemory<T> WrittenMemory { get; }

    /// <summary>
    /// Returns a read-only span of the written data.
    /// </summary>
    /// <remarks>
    /// For buffers with complex structures (e.g., <see cref="CompositeRentedBuffer"/>),
    /// this method returns a span of the <strong>first data segment</strong> or a representation
    /// based on the buffer's internal layout.
    /// </remarks>
    ReadOnlySpan<T> WrittenSpan { get; }

    /// <summary>
    /// Gets a value indicating whether the reader has reached the end of the buffer.
    /// </summary>
    bool IsEndOfBuffer { get; }

    /// <summary>
    /// Gets a value indicating whether the buffer contains readable data.
    /// </summary>
    bool IsReadable { get; }

    /// <summary>
    /// Gets the number of bytes available for reading.
    /// </summary>
    int ReadableBytes { get; }

    /// <summary>
    /// Gets a range of data as a read-only sequence.
    /// </summary>
    /// <param name="range">The range of indices to retrieve.</param>
    ReadOnlySequence<T> this[Range range] { get; }

    /// <summary>
    /// Gets the read-only data as a ReadOnlySequence.
    /// </summary>
    ReadOnlySequence<T> ReadOnlySequence { get; }
}
