namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a write data transfer for DDS topic.
/// </summary>
/// <param name="key">The topic key for identification.</param>
/// <param name="sample">The data sample to write.</param>
public record WriteData(
        TopicKey key,
        object sample
    ) {

    /// <summary>
    /// Creates a WriteData instance with specified parameters.
    /// </summary>
    /// <param name="topicName">The topic name.</param>
    /// <param name="typeName">The type name.</param>
    /// <param name="sample">The data sample.</param>
    /// <returns>New WriteData instance or null if sample is null.</returns>
    public static WriteData Create(
            string topicName,
            string typeName,
            object sample
        ) {
        // A null sample has no type to build the key from, so callers get null rather than an
        // exception.
        if (sample is null) {
            return null;
        }

        // The key uses the sample's runtime type, not a declared type, so subclasses produce their
        // own keys.
        var key = TopicKey.Create(sample.GetType(), topicName, typeName);
        return new WriteData(key, sample);
    }

    /// <summary>
    /// Creates a WriteData instance with default type name.
    /// </summary>
    /// <param name="topicName">The topic name.</param>
    /// <param name="sample">The data sample.</param>
    /// <returns>New WriteData instance or null if sample is null.</returns>
    public static WriteData Create(
            string topicName,
            object sample
        ) {
        // An empty type name is passed through to TopicKey.Create, which decides how the default
        // name is chosen.
        return Create(topicName, string.Empty, sample);
    }

    /// <summary>
    /// Creates a WriteData instance with default topic and type names.
    /// </summary>
    /// <param name="sample">The data sample.</param>
    /// <returns>New WriteData instance or null if sample is null.</returns>
    public static WriteData Create(object sample) {
        return Create(string.Empty, string.Empty, sample);
    }
}
