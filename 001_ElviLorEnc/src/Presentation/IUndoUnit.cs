namespace ElviLor.Enc.Presentation;

/// <summary>
/// Undo and Redo should be mutual inverses so units can be replayed repeatedly.
/// </summary>
public interface IUndoUnit
{
    /// <summary>
    /// Gets the description of the operation.
    /// </summary>
    string? Description { get; }

    /// <summary>
    /// Undoes the operation action.
    /// </summary>
    void Undo();

    /// <summary>
    /// Redoes the operation action.
    /// </summary>
    void Redo();
}
