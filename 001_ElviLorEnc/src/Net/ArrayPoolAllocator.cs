using System.Buffers;

namespace ElviLor.Enc.Net;

/// <summary>
/// Rents and returns the arrays of the rented buffers, over <see cref="ArrayPool{T}.Shared"/>.
/// </summary>
public sealed class ArrayPoolAllocator<T>
{
    public static readonly ArrayPoolAllocator<T> Default = new();

    private ArrayPoolAllocator()
    {
    }

    /// <summary>Rents an array of at least <paramref name="minimumLength"/> elements.</summary>
    public T[] Rent(int minimumLength) => ArrayPool<T>.Shared.Rent(minimumLength);

    /// <summary>Returns an array rented from <see cref="Rent"/>.</summary>
    public void Return(T[] array, bool clearArray = false) => ArrayPool<T>.Shared.Return(array, clearArray);
}
