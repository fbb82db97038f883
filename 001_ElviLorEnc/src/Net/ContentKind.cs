namespace ElviLor.Enc.Net;

/// <summary>
/// Specifies the type of content within a data structure.
/// </summary>
[Flags]
public enum ContentKind
{
    /// <summary>
    /// Default equals None, so an unset value means no user or encrypted content.
    /// </summary>
    None = 0,
    Default = None,
    User = 1 << 0,
    Encrypted = 1 << 1,
    All = User | Encrypted,
}
