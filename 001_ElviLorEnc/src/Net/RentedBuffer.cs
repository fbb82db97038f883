using System.Buffers;

namespace ElviLor.Enc.Net;

/// <summary>
/// Creates the pooled rented buffers. Writable buffers grow on demand; read-only buffers copy
/// their input into a rented array.
/// </summary>
public static class RentedBuffer
{
    /// <summary>Shared empty buffer; Retain and Release leave it untouched.</summary>
    public static IReadOnlyRentedBuffer<byte> Empty => ReadOnlyRentedBuffer<byte>.Empty;

    /// <summary>Creates a growable byte buffer; with <paramref name="zero"/> its array is cleared.</summary>
    public static IWritableRentedBuffer<byte> Create(int capacity, bool zero)
    {
        var buffer = new WritableRentedBuffer<byte>(capacity, allowResize: true);
        if (zero)
        {
            buffer.RentedArray.AsSpan().Clear();
        }

        return buffer;
    }

    /// <summary>Creates a growable buffer with at least <paramref name="capacity"/> elements.</summary>
    public static IWritableRentedBuffer<T> Create<T>(int capacity = default)
        => new WritableRentedBuffer<T>(capacity, allowResize: true);

    /// <summary>Creates a read-only buffer holding a copy of <paramref name="memory"/>.</summary>
    public static IReadOnlyRentedBuffer<byte> Create(ReadOnlyMemory<byte> memory)
        => new ReadOnlyRentedBuffer<byte>(memory);

    /// <summary>Creates a read-only buffer holding a copy of <paramref name="memory"/>.</summary>
    public static IReadOnlyRentedBuffer<T> Create<T>(ReadOnlyMemory<T> memory)
        => new ReadOnlyRentedBuffer<T>(memory);

    /// <summary>Creates a read-only buffer holding a copy of <paramref name="sequence"/>.</summary>
    public static IReadOnlyRentedBuffer<byte> Create(ReadOnlySequence<byte> sequence)
        => sequence.IsSingleSegment
            ? new ReadOnlyRentedBuffer<byte>(sequence.FirstSpan)
            : new ReadOnlyRentedBuffer<byte>(sequence.ToArray());
}
