using System.Buffers;

namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a rented buffer that supports both reading and writing operations.
/// </summary>
/// <remarks>
/// This interface extends <see cref="IReadOnlyRentedBuffer{T}"/> and <see cref="IBufferWriter{T}"/>,
/// providing the following capabilities:
/// 
/// <list type="bullet">
///   <item><description><see cref="IRentedBuffer{T}"/> - Base buffer capabilities with <see cref="ReaderIndex"/> and <see cref="WriterIndex"/></description></item>
///   <item><description><see cref="IReadOnlyRentedBuffer{T}"/> - Read-only access methods and properties</description></item>
///   <item><description><see cref="IBufferWriter{T}"/> - Standard .NET buffer writing operations</description></item>
/// </list>
/// 
/// <para>
/// Note that this interface deliberately does not include capacity management operations (such as resizing
/// or reallocation), as adding new capacity can be a heavy operation and should be explicitly managed by the user.
/// </para>
/// </remarks>
/// <typeparam name="T">The type of elements stored in the buffer</typeparam>
public interface IWritableRentedBuffer<T> : IReadOnlyRentedBuffer<T>, IBufferWriter<T>
{
    /// <summary>
    /// Gets the remaining free capacity in the buffer.
    /// </summary>
    /// <remarks>
    /// Represents the number of elements that can still be written to the buffer
    /// without exceeding the current capacity.
    /// </remarks>
    int FreeCapacity { get; }

    /// <summary>
    /// Gets a value indicating whether the buffer can be written to.
    /// </summary>
    bool IsWritable { get; }

    /// <summary>
    /// Gets the remaining capacity available for writing in the buffer.
    /// </summary>
    int WritableBytes { get; }

    /// <summary>
    /// Sets the current write position in the buffer.
    /// </summary>
    /// <param name="writerIndex">The new writer index</param>
    bool SetWriterIndex(int writerIndex);

    /// <summary>
    /// Resets the buffer's reader and writer indices to their initial state.
    /// </summary>
    /// <remarks>
    /// This method returns the buffer to its initial state where <see cref="IRentedBuffer{T}.ReaderIndex"/>
    /// and <see cref="WriterIndex"/> are both set to zero. This is useful when reusing a buffer for a
    /// different operation without allocating a new buffer instance.
    /// If the buffer implementation supports reference counting, multiple participants sharing
    /// the buffer may be affected by this operation.
    /// </remarks>
    void Reset();

    /// <summary>
    /// Writes a read-only memory region to the buffer at the specified destination index.
    /// </summary>
    /// <param name="data">The memory region to write.</param>
    /// <param name="destinationIndex">The position in the buffer where the data should begin. Defaults to 0.</param>
    void Write(ReadOnlyMemory<T> data, int destinationIndex = 0);

    /// <summary>
    /// Writes a read-only memory region to the buffer at the logical end position, using an internal offset reference.
    /// </summary>
    /// <param name="data">The memory region to write.</param>
    /// <remarks>
    /// This method internally uses a destination index of 0 and passes an <c>offset</c> reference pointing to the end
    /// of the currently written data. The offset is then updated after the write operation, making it suitable for
    /// appending data sequentially without explicitly tracking the destination index.
    /// </remarks>
    void WriteAtOffset(ReadOnlyMemory<T> data);

    /// <summary>
    /// Gets or sets the value at the specified index in the buffer.
    /// </summary>
    /// <remarks>
    /// Setting a value is only valid for writable portions of the buffer
    /// that have sufficient capacity. Attempting to write beyond the available capacity
    /// will result in an <see cref="IndexOutOfRangeException"/>. Implementations may perform
    /// auto-expansion in some cases.
    /// </remarks>
    T this[Index index] { get; set; }

    /// <summary>
    /// Advances the writer index by the specified number of elements.
    /// </summary>
    /// <param name="count">The number of elements to advance the writer position by. Must be a non-negative integer.</param>
    void Advance(int count);

    /// <summary>
    /// Shrinks the buffer's capacity to the minimum required for its current content.
    /// </summary>
    /// <returns>
    /// True if the buffer was shrunk successfully; false if shrinking is not supported or not applicable.
    /// </returns>
    bool Shrink();

    /// <summary>
    /// Shrinks the buffer's capacity to the specified size.
    /// </summary>
    /// <param name="newCapacity">The target capacity to shrink to. Must be at least the buffer's current writer index.</param>
    /// <returns>
    /// True if the buffer was shrunk successfully; false if shrinking is not supported or the specified capacity
    /// is smaller than the current writer index.
    /// </returns>
    bool ShrinkTo(int newCapacity);

    /// <summary>
    /// Returns a read-only version of this buffer that shares the same underlying data.
    /// </summary>
    /// <returns>
    /// An <see cref="IReadOnlyRentedBuffer{T}"/> representing this buffer with read-only access,
    /// or the buffer itself if it already supports read-only access.
    /// </returns>
    /// <remarks>
    /// The returned read-only buffer references the same underlying data as the original buffer.
    /// The data remains valid as long as at least one reference exists to the underlying memory.
    /// </remarks>
    IReadOnlyRentedBuffer<T> AsReadOnly();
}
