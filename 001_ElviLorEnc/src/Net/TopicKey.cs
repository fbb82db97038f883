namespace ElviLor.Enc.Net;

/// <summary>
/// Identifies a topic by its data type and names; equal keys name the same topic. An empty topic
/// name becomes the type's name, an empty type name the type's full name.
/// </summary>
public sealed record TopicKey(Type TopicType, string TopicName, string TypeName)
{
    public static TopicKey Create(Type topicType, string topicName = "", string typeName = "")
    {
        ArgumentNullException.ThrowIfNull(topicType);
        return new TopicKey(topicType,
            string.IsNullOrEmpty(topicName) ? topicType.Name : topicName,
            string.IsNullOrEmpty(typeName) ? topicType.FullName ?? topicType.Name : typeName);
    }
}
