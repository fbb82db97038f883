/*
 * Describes a DDS channel built on one domain participant, from which topics, publishers,
 * subscribers and data writers are obtained by key or name. Writes go through a named publisher,
 * which defaults to "DefaultPublisher". Write reports its outcome as a bool, and WriteAsync
 * returns a Task<bool>. The interface also joins the general channel, writable, closable and
 * attribute-map contracts, and channels compare with each other.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

public interface IDdsChannel : IChannel, IWritable, IClosable, IAttributeMap, IComparable<IChannel>
{
    DomainParticipantInstance Participant { get; }

    TopicInstance<T> GetTopic<T>(TopicKey key, string profile = "") where T : class, IEquatable<T>;

    PublisherInstance GetPublisher(string publisherName = "DefaultPublisher", string profile = "");
    SubscriberInstance GetSubscriber(string subscriberName = "DefaultSubscriber", string profile = "");

    /// <summary>
    /// The non-generic overload returns the IDataWriter wrapper; the generic one returns a typed
    /// DataWriterInstance&lt;T&gt;.
    /// </summary>
    IDataWriter GetDataWriter(TopicKey topic, string profile = "", string publisherName = "DefaultPublisher");
    DataWriterInstance<T> GetDataWriter<T>(TopicKey topic, string profile = "", string publisherName = "DefaultPublisher") where T : class, IEquatable<T>;

    /// <summary>
    /// Write picks the topic, type, profile and publisher by name, while WriteAsync below takes a
    /// TopicKey instead.
    /// </summary>
    bool Write(object value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher");
    bool Write<T>(T value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher") where T : class, IEquatable<T>;

    Task<bool> WriteAsync(object value, TopicKey topic, string publisherName = "DefaultPublisher");
    Task<bool> WriteAsync<T>(T value, TopicKey topic, string publisherName = "DefaultPublisher") where T : class, IEquatable<T>;
}
