namespace ElviLor.Enc.Net;

/// <summary>
/// Lets an object supply its own text for leak reports.
/// </summary>
public interface IResourceLeakHint
{
    /// <summary>
    /// Returns a human-readable message that potentially enables easier resource leak tracking.
    /// </summary>
    string ToHintString();
}
