/*
 * Collects DDS entity descriptors on a bootstrapper and builds them against the channel's
 * participant once the channel starts. The Register methods enqueue descriptors into one queue per
 * entity kind. StartAsync validates, initializes and registers the channel, then drains the queues
 * in a fixed order: topics, publishers, subscribers, writers, readers. Init pushes the domain id
 * into the channel configuration; when an external participant is supplied, it injects that
 * participant and sets ParticipantProvided, which DdsChannel checks when registering and
 * deregistering. DdsReader<T> and DdsTopic<T> are typed descriptors whose Build calls the
 * participant's get-or-create methods.
 */
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Transport.Channels.internals;


namespace ElviLor.Enc.Net;

/// <summary>
/// Build does nothing when there is no participant. Otherwise it gets or creates the named
/// subscriber, then gets or creates the reader for TopicKey with the Profile QoS.
/// </summary>
public class DdsReader<T> : DdsReader where T : class, IEquatable<T>
{
    /// <summary>
    /// Readers that share a SubscriberName all go through GetOrCreateSubscriber with the same
    /// configuration name.
    /// </summary>
    public string SubscriberName { get; init; } = "DefaultSubscriber";

    public DdsReader() : base(typeof(T)) { }

    internal override void Build(DomainParticipantInstance? instance)
    {
        if (instance == null) return;

        instance
            .GetOrCreateSubscriber(new SubscriberConfiguration(this.SubscriberName))
            .GetOrCreateDataReader<T>(new DataReaderConfiguration(this.TopicKey).WithQos(Profile));
    }
}

public class DdsTopic<T> : DdsTopic where T : class, IEquatable<T>
{
    public DdsTopic() : base(typeof(T)) { }

    /// <summary>
    /// Gets or creates the topic for TopicKey with the Profile QoS; a null participant is skipped
    /// silently.
    /// </summary>
    internal override void Build(DomainParticipantInstance? instance)
    {
        if (instance == null) return;

        instance.GetOrCreateTopic<T>(new TopicConfiguration(TopicKey).WithQos(Profile));
    }
}

public sealed class DdsBootstrapper : AbstractBootstrapper<DdsBootstrapper, IDdsChannel>
{
    private static readonly IInternalLogger Logger = InternalLoggerFactory.GetInstance<DdsBootstrapper>();
    private int _domainID;
    private DomainParticipantInstance? _participant = null;

    /// <summary>
    /// There is one queue per kind, so the build order in StartAsync is fixed whatever order the
    /// Register calls came in.
    /// </summary>
    private readonly ConcurrentQueue<DdsObject> topicActions = [];
    private readonly ConcurrentQueue<DdsObject> publisherActions = [];
    private readonly ConcurrentQueue<DdsObject> subscriberActions = [];
    private readonly ConcurrentQueue<DdsObject> writerActions = [];
    private readonly ConcurrentQueue<DdsObject> readerActions = [];

    public DdsBootstrapper() => ChannelFactory(() => new DdsChannel());
    /// <summary>
    /// The queues are copied into new ConcurrentQueue instances, so draining one bootstrapper
    /// leaves the copy's registrations intact. The participant reference itself is shared.
    /// </summary>
    public DdsBootstrapper(DdsBootstrapper bootstrapper) : base(bootstrapper)
    {
        _domainID = bootstrapper._domainID;
        _participant = bootstrapper._participant;
        topicActions = new(bootstrapper.topicActions);
        publisherActions = new(bootstrapper.publisherActions);
        subscriberActions = new(bootstrapper.subscriberActions);
        writerActions = new(bootstrapper.writerActions);
        readerActions = new(bootstrapper.readerActions);
    }

    public DdsBootstrapper DomainID(int domainID)
    {
        this._domainID = domainID;
        return this;
    }

    public DdsBootstrapper UseParticipant(DomainParticipantInstance participant)
    {
        this._participant = participant;
        return this;
    }

    public DdsBootstrapper RegisterTopic(params DdsTopic[] topics)
    {
        foreach (var topic in topics)
        {
            this.topicActions.Enqueue(topic);
        }

        return this;
    }

    public DdsBootstrapper RegisterDataWriter(params DdsWriter[] writers)
    {
        foreach (var writer in writers)
        {
            this.writerActions.Enqueue(writer);
        }

        return this;
    }

    public DdsBootstrapper RegisterDataReader(params DdsReader[] readers)
    {
        foreach (var reader in readers)
        {
            this.readerActions.Enqueue(reader);
        }

        return this;
    }

    public DdsBootstrapper RegisterPublisher(params DdsPublisher[] publishers)
    {
        foreach (var publisher in publishers)
        {
            this.publisherActions.Enqueue(publisher);
        }

        return this;
    }

    public DdsBootstrapper RegisterSubscriber(params DdsSubscriber[] subscribers)
    {
        foreach (var subscriber in subscribers)
        {
            this.subscriberActions.Enqueue(subscriber);
        }

        return this;
    }

    /// <summary>
    /// Returns null when InitAndRegisterAsync does not produce an IDdsChannel. The queues are
    /// emptied by TryDequeue, so a second StartAsync on the same instance builds nothing; a clone
    /// made beforehand keeps its own copies.
    /// </summary>
    public async Task<IDdsChannel?> StartAsync()
    {
        this.Validate();

        if (await this.InitAndRegisterAsync() is IDdsChannel ddsChannel)
        {
            while (this.topicActions.TryDequeue(out var action))
            {
                // Participant may be null here; the Build overrides shown return early in that
                // case.
                action.Build(ddsChannel.Participant);
            }

            while (publisherActions.TryDequeue(out var action))
            {
                action.Build(ddsChannel.Participant);
            }

            while (subscriberActions.TryDequeue(out var action))
            {
                action.Build(ddsChannel.Participant);
            }

            while (writerActions.TryDequeue(out var action))
            {
                action.Build(ddsChannel.Participant);
            }

            while (readerActions.TryDequeue(out var action))
            {
                action.Build(ddsChannel.Participant);
            }

            return ddsChannel;
        }

        return null;
    }

    /// <summary>
    /// The domain id is written to the configuration before base.Init runs.
    /// </summary>
    protected override void Init(IDdsChannel channel)
    {
        channel.Configuration?.SetOption(DdsChannelOption.DomainID, _domainID);
        base.Init(channel);
        if (this._participant != null)
        {
            // Injection happens only when both interfaces are implemented, but ParticipantProvided
            // is set whenever a participant was supplied, even if the injection was skipped.
            if (channel is IParticipantUpdater updater && this._participant is IChannelAssignable ddsParticipant)
            {
                updater.UpdateParticipant(this._participant);
                ddsParticipant.Assign(channel);
            }

            channel?.Configuration?.SetOption(DdsChannelOption.ParticipantProvided, true);
        }
    }

    /// <summary>
    /// Besides the base checks, a missing handler throws InvalidOperationException.
    /// </summary>
    public override DdsBootstrapper Validate()
    {
        base.Validate();

        if (this.Handler() == null)
        {
            throw new InvalidOperationException("handler not set");
        }

        return this;
    }

    public override DdsBootstrapper Clone()
    {
        return new DdsBootstrapper(this);
    }

    /// <summary>
    /// The clone gets the given event loop group; everything else, including the pending queues, is
    /// copied.
    /// </summary>
    public DdsBootstrapper Clone(IEventLoopGroup group)
    {
        var bootstrapper = new DdsBootstrapper(this);
        bootstrapper.Group(group);
        return bootstrapper;
    }


    /// <summary>
    /// Drops the last character of the base text, then re-appends it as ')' after the domain. For
    /// example, "B(x)" with domain 5 becomes "B(x, DomainID: 5)".
    /// </summary>
    public override string ToString()
    {
        var buf = new StringBuilder(base.ToString());
        buf.Length = buf.Length - 1;
        return buf.Append($", DomainID: {_domainID}").Append(')').ToString();
    }
}
