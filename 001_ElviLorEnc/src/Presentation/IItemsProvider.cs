using System.Collections;

namespace ElviLor.Enc.Presentation;

public interface IItemsProvider<T>
{
    /// <summary>
    /// Fetches the total number of items available.
    /// </summary>
    /// <returns>Total number of items.</returns>
    int GetCount();

    /// <summary>
    /// Fetches a range of items.
    /// </summary>
    /// <param name="startIndex">The start index of the range.</param>
    /// <param name="count">The count of the range.</param>
    /// <returns>A list of items in the specified range.</returns>
    IList<T> GetRange(int startIndex, int count);
}
