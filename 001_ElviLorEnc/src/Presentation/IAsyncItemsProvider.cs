using System.Collections;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Defines a contract to implement an <see cref="IList"/> with asynchronous items provider.
/// </summary>
public interface IAsyncItemsProvider<T>
{
    /// <summary>
    /// Fetches the total number of items available.
    /// </summary>
    /// <returns>Total number of items.</returns>
    Task<int> GetCountAsync(CancellationToken token);

    /// <summary>
    /// Asynchronously fetches a range of items.
    /// </summary>
    /// <param name="startIndex">The start index of the range.</param>
    /// <param name="count">The count of the range.</param>
    /// <returns>A list of items in the specified range.</returns>
    Task<IList<T>> GetRangeAsync(int startIndex, int count, CancellationToken token);
}
