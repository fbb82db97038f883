using ElviLor.Enc.Net.Transport.Channels.internals;

namespace ElviLor.Enc.Net;

/// <summary>
/// An entity registration a DdsBootstrapper queues and builds once the channel has a participant.
/// Profile names the QoS profile; empty keeps the default QoS.
/// </summary>
public abstract class DdsObject
{
    public string Profile { get; init; } = "";

    internal abstract void Build(DomainParticipantInstance? instance);
}

/// <summary>A registration of the topic its names give; empty names take the defaults of TopicKey.Create.</summary>
public abstract class DdsTopicObject : DdsObject
{
    protected DdsTopicObject(Type dataType) => DataType = dataType;

    public Type DataType { get; }

    public string TopicName { get; init; } = "";

    public string TypeName { get; init; } = "";

    public TopicKey TopicKey => TopicKey.Create(DataType, TopicName, TypeName);
}

/// <summary>A topic registration.</summary>
public abstract class DdsTopic(Type dataType) : DdsTopicObject(dataType);

/// <summary>A reader registration.</summary>
public abstract class DdsReader(Type dataType) : DdsTopicObject(dataType);

/// <summary>A writer registration.</summary>
public abstract class DdsWriter(Type dataType) : DdsTopicObject(dataType);

/// <summary>
/// Typed writer registration. The publisher is looked up or created by PublisherName before the
/// writer is attached to it.
/// </summary>
public class DdsWriter<T> : DdsWriter where T : class, IEquatable<T>
{
    public string PublisherName { get; init; } = "DefaultPublisher";

    public DdsWriter() : base(typeof(T)) { }

    internal override void Build(DomainParticipantInstance? instance)
    {
        if (instance == null) return;

        instance
            .GetOrCreatePublisher(new PublisherConfiguration(PublisherName))
            .GetOrCreateDataWriter<T>(new DataWriterConfiguration(TopicKey).WithQos(Profile));
    }
}

/// <summary>A named publisher registration.</summary>
public class DdsPublisher : DdsObject
{
    public string Name { get; init; } = "DefaultPublisher";

    internal override void Build(DomainParticipantInstance? instance)
        => instance?.GetOrCreatePublisher(new PublisherConfiguration(Name).WithQos(Profile));
}

/// <summary>A named subscriber registration.</summary>
public class DdsSubscriber : DdsObject
{
    public string Name { get; init; } = "DefaultSubscriber";

    internal override void Build(DomainParticipantInstance? instance)
        => instance?.GetOrCreateSubscriber(new SubscriberConfiguration(Name).WithQos(Profile));
}
