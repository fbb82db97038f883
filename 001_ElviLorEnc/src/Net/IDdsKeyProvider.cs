namespace ElviLor.Enc.Net;

/// <summary>
/// Provides access to an immutable key used for identification or lookup operations.
/// </summary>
/// <typeparam name="TKey">The type of the key. Must be covariant.</typeparam>
public interface IDDSKeyProvider<out TKey>
{
    /// <summary>
    /// Gets the key associated with this instance.
    /// </summary>
    /// <value>
    /// The key of type <typeparamref name="TKey"/> that uniquely identifies this instance.
    /// </value>
    TKey Key { get; }
}
