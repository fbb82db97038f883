/*
 * Channel that owns or borrows a DDS DomainParticipantInstance and exposes get-or-create helpers
 * and write calls that all delegate to it. DoRegister creates a participant from the configured
 * domain id and profile unless the configuration marks the participant as provided; deregistering,
 * closing and Dispose dispose it only when it was not provided. When there is no participant, the
 * helpers return null or false. Pipeline writes through the unsafe only filter the message and
 * complete, while DDS samples go out through the participant's Write methods.
 * DefaultDdsChannelConfiguration keeps the domain id, profile and provided flag as channel
 * options, checked after the base options.
 */
using ElviLor.Enc.Common;
using Rti.Dds.Subscription;
using ElviLor.Enc.Net.Transport.Channels.internals;

namespace ElviLor.Enc.Net;

public class DdsChannel : AbstractChannel, IDdsChannel, IParticipantUpdater, IDisposable
{
    private static readonly IInternalLogger Logger = InternalLoggerFactory.GetInstance<DdsChannel>();
    /// <summary>
    /// Stays null until DoRegister or UpdateParticipant sets it; every helper checks it first.
    /// </summary>
    protected DomainParticipantInstance? participant = null;
    
    public override ChannelType ChannelType => ChannelType.Dds;

    /// <summary>
    /// Reported as open at all times, independent of whether a participant exists.
    /// </summary>
    public override bool Open => true;

    private readonly IDDSChannelConfiguration _config;

    /// <summary>
    /// This channel has no parent; the null parent is passed straight to the base.
    /// </summary>
    public DdsChannel() : base(null!)
    {
        this._config = new DefaultDdsChannelConfiguration(this);
    }

    public DdsChannel(IChannel parent) : base(parent)
    {
        this._config = new DefaultDdsChannelConfiguration(this);
    }

    public override IDDSChannelConfiguration? Configuration => _config;

    public DomainParticipantInstance? Participant => participant;

    protected override IDdsChannelUnsafe NewUnsafe0() => new DdsChannelUnsafe(this);
    protected override void DoClose()
    {}
    sealed class DdsChannelUnsafe : AbstractUnsafe, IDdsChannelUnsafe
    {
        private DdsChannel? Channel => (DdsChannel)this._channel;
        public DdsChannelUnsafe(DdsChannel channel): base(channel)
        {
        }

        /// <summary>
        /// On every failure path the message is released before a faulted task is returned. On
        /// success the filtered message is not forwarded anywhere and the task completes.
        /// </summary>
        public override Task WriteAsync(object msg)
        {
            if (this.Channel == null)
            {
                ReferenceCountUtil.Release(msg);
                return TaskEx.FromException(new ClosedChannelException());
            }

            if (this.Channel.participant == null)
            {
                ReferenceCountUtil.Release(msg);
                return TaskEx.FromException(new ClosedChannelException());
            }

            try
            {
                msg = Channel.FilterOutboundMessage(msg);
            }
            catch (Exception cause)
            {
                ReferenceCountUtil.Release(msg);
                return TaskEx.FromException(cause);
            }

            // The sample itself goes to DDS through the writer; the pipeline write is done here.
            return TaskEx.Completed;
        }

        protected override void Flush0()
        {
        }
    }

    protected interface IDdsChannelUnsafe : IChannelUnsafe
    {
    }

    /// <summary>
    /// Nothing is created when the participant is provided. An owned participant already present is
    /// disposed through DoDeregister before it is replaced. A null profile becomes "", and the
    /// participant name is always "".
    /// </summary>
    protected override void DoRegister()
    {
        if (this.Configuration == null) return;

        if (this.Configuration.ParticipantProvided) { return; }

        if (this.participant != null)
        {
            this.DoDeregister();
        }

        var domainId = this.Configuration.DomainID;
        var profile = Configuration.Profile ?? "";
        this.participant = new DomainParticipantInstance(this, new ParticipantConfiguration(domainId, "").WithQos(profile));
    }

    /// <summary>
    /// Disposes only an owned participant, so an injected one survives Close, Dispose and
    /// deregistration.
    /// </summary>
    protected override void DoDeregister()
    {
        if (this.Configuration == null) return;
        if (!this.Configuration.ParticipantProvided && this.participant != null)
        {
            this.participant.Dispose();
            this.participant = null;
        }
    }

    /// <summary>
    /// The new participant replaces the reference without disposing the previous one.
    /// </summary>
    void IParticipantUpdater.UpdateParticipant(DomainParticipantInstance participant) => this.participant = participant;

    /// <summary>
    /// Returns false with a null instance when there is no participant; otherwise the topic is
    /// fetched or created with the given profile, "" by default.
    /// </summary>
    public bool GetTopic<T>(TopicKey key, out TopicInstance<T>? instance, string profile = "")
                                                            where T : class, IEquatable<T>
    {
        if (participant == null)
        {
            instance = null;
            return false;
        }
        instance = participant.GetOrCreateTopic<T>(new TopicConfiguration(key).WithQos(profile));
        return true;
    }

    public TopicInstance<T>? GetTopic<T>(TopicKey key, string profile = "")
        where T : class, IEquatable<T>
    {
        if (this.participant == null) return null;

        return participant.GetOrCreateTopic<T>(new TopicConfiguration(key).WithQos(profile));
    }

    /// <summary>
    /// Returns null when there is no participant; otherwise gets or creates the publisher by name
    /// with the profile QoS.
    /// </summary>
    public PublisherInstance? GetPublisher(string publisherName = "DefaultPublisher", string profile = "")
    {
        if (this.participant == null) return null;

        return participant.GetOrCreatePublisher(new PublisherConfiguration(publisherName).WithQos(profile));
    }

    public bool TryGetPublisher(string publisherName, out PublisherInstance? instance, string profile = "")
    {
        if (participant == null)
        {
            instance = null;
            return false;
        }

        instance = participant.GetOrCreatePublisher(new PublisherConfiguration(publisherName).WithQos(profile));
        return true;
    }

    /// <summary>
    /// Same pattern as GetPublisher, for subscribers.
    /// </summary>
    public SubscriberInstance? GetSubscriber(string subscriberName = "DefaultSubscriber", string profile = "")
    {
        if (this.participant == null) return null;

        return this.participant.GetOrCreateSubscriber(new SubscriberConfiguration(subscriberName).WithQos(profile));
    }

    public bool TryGetSubscriber(string subscriberName, out SubscriberInstance? instance, string profile = "")
    {
        if (participant == null)
        {
            instance = null;
            return false;
        }

        instance = participant.GetOrCreateSubscriber(new SubscriberConfiguration(subscriberName).WithQos(profile));
        return true;
    }

    /// <summary>
    /// With no participant the null-conditional chain yields false; otherwise the participant's
    /// result is returned.
    /// </summary>
    public bool Write(object value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher")
    => participant?.Write(value, topicName, typeName, profile, publisherName) ?? false;
    
    public bool Write<T>(T value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher") 
        where T : class, IEquatable<T>
    => participant?.Write<T>(value, topicName, typeName, profile, publisherName) ?? false;
    
    /// <summary>
    /// Awaiting an already-completed task does not yield, so the write runs synchronously on the
    /// calling thread.
    /// </summary>
    public async Task<bool> WriteAsync(object value, TopicKey topic, string publisherName = "DefaultPublisher")
    {
        if (this.participant == null) return false;

        await Task.CompletedTask;
        return participant.Write(value, topic, publisherName);
    }

    public async Task<bool> WriteAsync<T>(T value, TopicKey topic, string publisherName = "DefaultPublisher")
        where T : class, IEquatable<T>
    {
        if (this.participant == null) return false;

        await Task.CompletedTask;
        return participant.Write<T>(value, topic, publisherName);
    }

    /// <summary>
    /// Returns null when there is no participant.
    /// </summary>
    public DataWriterInstance<T>? GetDataWriter<T>(TopicKey topic, string profile = "", string publisherName = "DefaultPublisher") 
        where T : class, IEquatable<T>
    {
        return participant?.GetOrCreateDataWriter<T>(topic, profile, publisherName);
    }

    public IDataWriter? GetDataWriter(TopicKey topic, string profile = "", string publisherName = "DefaultPublisher")
    {
        return participant?.GetOrCreateDataWriter(topic, profile, publisherName);
    }

    /// <summary>
    /// Outbound buffers are not flushed here; DdsChannelUnsafe.WriteAsync completes writes itself
    /// and Flush0 is empty.
    /// </summary>
    protected override void DoWrite(ChannelOutboundBuffer input)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The participant is deregistered before the base close runs.
    /// </summary>
    public override Task CloseAsync()
    {
        this.DoDeregister();
        return base.CloseAsync();
    }

    public void Dispose()
    {
        this.DoDeregister();
    }
}

/// <summary>
/// Option keys for the domain id, the QoS profile and whether the participant is supplied from
/// outside.
/// </summary>
public class DdsChannelOption(int id, string name) : ChannelOption(id, name)
{
    public static readonly ChannelOption<int> DomainID = ChannelOption.ValueOf<int>("DDS_DOMAIN_ID");
    public static readonly ChannelOption<string> Profile = ChannelOption.ValueOf<string>("DDS_PROFILE");
    public static readonly ChannelOption<bool> ParticipantProvided = ChannelOption.ValueOf<bool>("DDS_PARTICIPANT_PROVIDED");
}

public class DefaultDdsChannelConfiguration : DefaultChannelConfiguration, IDDSChannelConfiguration
{
    public string Profile { get; private set; } = string.Empty;
    /// <summary>
    /// Stored as an int so Interlocked.Exchange can set it; 1 means provided.
    /// </summary>
    private volatile int _participantProvided;

    public DefaultDdsChannelConfiguration(IChannel channel) : base(channel)
    {
    }

    public DefaultDdsChannelConfiguration(IChannel channel, IRecvByteBufAllocator allocator) : base(channel, allocator)
    {
    }

    /// <summary>
    /// The three DDS options are answered from the properties below; any other option goes to the
    /// base.
    /// </summary>
    public override T GetOption<T>(ChannelOption<T> option)
    {
        if (DdsChannelOption.DomainID.Equals(option)) { return (T)(object)DomainID; }
        if (DdsChannelOption.Profile.Equals(option)) { return (T)(object)(Profile ?? string.Empty); }
        if (DdsChannelOption.ParticipantProvided.Equals(option)) { return (T)(object)ParticipantProvided; }

        return base.GetOption(option);
    }

    /// <summary>
    /// The base gets the first chance; only when it does not accept the option are the DDS branches
    /// tried. For example, SetOption(DomainID, 7) stores 7 and returns true, while an unknown
    /// option returns false.
    /// </summary>
    public override bool SetOption<T>(ChannelOption<T> option, T value)
    {
        if (base.SetOption(option, value))
        {
            return true;
        }
        object? v = value;
        if (DdsChannelOption.DomainID.Equals(option))
        {
            DomainID = (int)v!;
        }
        else if (DdsChannelOption.Profile.Equals(option)) 
        {
            // A null profile is stored as an empty string.
            Profile = (string)v! ?? string.Empty;
        }
        else if (DdsChannelOption.ParticipantProvided.Equals(option)) 
        {
            ParticipantProvided = (bool)v!;
        }
        else 
        {
            return false;
        }

        return true;
    }

    public int DomainID { get; private set; }

    /// <summary>
    /// Writes go through Interlocked.Exchange and reads go through the volatile field, so a flag
    /// set while the channel is being set up is seen by the register and deregister checks.
    /// </summary>
    public bool ParticipantProvided
    {
        get => _participantProvided == 1;
        private set
        {
            Interlocked.Exchange(ref _participantProvided, value ? 1 : 0);
        }
    }
}
