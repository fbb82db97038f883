/*
 * Wraps a DDS DomainParticipant for one domain ID, reusing a participant already found by domain
 * ID or by name, or else creating one through the shared factory. The constructor sets the
 * channel, logger and three registries, then the key, then the participant, and finally a default
 * publisher and subscriber. Topics, publishers and subscribers are cached in concurrent
 * dictionaries and exposed through explicit IDomainParticipantProvider members, so child instances
 * reach the participant, its channel and the registries through this object. The Write overloads
 * resolve a publisher and then a data writer through these caches before writing. Disposal runs
 * the Token, which tears down only a participant this instance created.
 */
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.interfaces;
using ElviLor.Enc.Net.Transport.Channels.internals;
using Rti.Dds.Topics;

using Microsoft.Extensions.Logging;
using Rti.Dds.Domain;
using Rti.Dds.Subscription;

using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reflection;

using Omg.Dds.Core;
using Rti.Dds.Publication;

namespace ElviLor.Enc.Net;

/// <summary>
/// Instance representing a DomainParticipant that manages DDS domain connections.
/// </summary>
public class DomainParticipantInstance : DdsInstance<DomainParticipantInstance, int, DomainParticipant, DomainParticipantQos>, IDomainParticipantProvider, IChannelAssignable {
    /// <summary>
    /// One factory is shared by every instance; all participant lookups and creations go through
    /// it.
    /// </summary>
    internal static readonly DomainParticipantFactory _factory = DomainParticipantFactory.Instance;
    /// <summary>
    /// Values are typed as IDdsInstance so that TopicInstance&lt;T&gt; entries with different T
    /// share one dictionary; GetOrCreateTopic&lt;T&gt; casts back on the way out.
    /// </summary>
    private readonly ConcurrentDictionary<TopicKey, IDdsInstance> _topics;
    private readonly ConcurrentDictionary<string, PublisherInstance> _publishers;
    private readonly ConcurrentDictionary<string, SubscriberInstance> _subscribers;

    /// <summary>
    /// May be null for an instance built through Create until IChannelAssignable.Assign supplies a
    /// channel.
    /// </summary>
    IDdsChannel IDdsProvider.Channel => _channel;

    int IDomainParticipantProvider.DomainId => Key;

    DomainParticipantInstance IDomainParticipantProvider.Participant => this;

    ConcurrentDictionary<TopicKey, IDdsInstance> IDomainParticipantProvider.Topics => _topics;

    ConcurrentDictionary<string, PublisherInstance> IDomainParticipantProvider.Publishers => _publishers;

    ConcurrentDictionary<string, SubscriberInstance> IDomainParticipantProvider.Subscribers => _subscribers;

    /// <summary>
    /// Gets the domain ID associated with this DomainParticipant.
    /// </summary>
    public override int Key { get; init; }

    /// <summary>
    /// Gets the DomainParticipant Channel.
    /// </summary>
    private IDdsChannel _channel { get; set; }

    /// <summary>
    /// Gets the DomainParticipant QoS settings.
    /// </summary>
    public override DomainParticipantQos Qos => Entity?.Qos;

    /// <summary>
    /// Initializes a new DomainParticipantInstance.
    /// </summary>
    /// <param name="channel">The DDS Channel.</param>
    /// <param name="config">The participant configuration.</param>
    internal DomainParticipantInstance(IDdsChannel channel, ParticipantConfiguration config) {
        _channel = channel;
        // The label uses the participant name when the domain ID equals INVALID_DOMAIN_ID and the
        // domain ID otherwise; the cast to object gives both branches of the conditional one type.
        Logger = InternalLoggerFactory.GetInstance($"DomainParticipant[{(config.DomainId == INVALID_DOMAIN_ID ? config.ParticipantName : (object)config.DomainId)}]", false, null);

        // The registries must exist before InitializeDefaultEndpoints, which adds to them.
        _topics = new();
        _publishers = new();
        _subscribers = new();
        Key = config.DomainId;
        // The participant is resolved before the default endpoints, which are constructed against
        // this instance.
        InitializeParticipant(config);
        InitializeDefaultEndpoints();
    }

    /// <summary>
    /// Builds a configuration with an empty participant name and the given profile, and passes a
    /// null channel.
    /// </summary>
    public static DomainParticipantInstance Create(int domainId, string profile = "") {
        var cfg = new ParticipantConfiguration(domainId, "").WithQos(profile);

        return new(null, cfg);
    }
    /// <summary>
    /// Replaces the channel after construction; this is reachable only through the interface.
    /// </summary>
    void IChannelAssignable.Assign(IDdsChannel channel) {
        _channel = channel;
    }

    /// <summary>
    /// Initializes the participant by looking up existing or creating new one.
    /// </summary>
    /// <param name="config">The participant configuration for lookup or creation.</param>
    private void InitializeParticipant(ParticipantConfiguration config) {
        // A lookup comes first so that a participant already in the process is reused; a new one
        // is created only when both lookups miss.
        if (!TryLookupExistingParticipant(config))
            CreateNewParticipant(config);

        // Ownership rule: a looked-up participant belongs elsewhere, so neither its children nor
        // the entity are disposed. For an owned one, the children go first and then the entity.
        Token = Disposable.Create(() => {
            if (!IsLookupEntity) {
                DisposeContainedEntities();
                Entity?.Dispose();
            }
        });
    }

    /// <summary>
    /// Tries the domain ID unless it is INVALID_DOMAIN_ID, then the participant name unless it is
    /// empty; the first hit marks the entity as looked up.
    /// </summary>
    private bool TryLookupExistingParticipant(ParticipantConfiguration config) {
        if (config.DomainId != INVALID_DOMAIN_ID) {
            Entity = _factory.LookupParticipant(config.DomainId);

            if (Entity is not null) {
                IsLookupEntity = true;
                return true;
            }
        }

        if (!string.IsNullOrEmpty(config.ParticipantName)) {
            Entity = _factory.LookupParticipant(config.ParticipantName);

            if (Entity is not null) {
                IsLookupEntity = true;
                return true;
            }
        }


        return false;
    }

    private void CreateNewParticipant(ParticipantConfiguration config) {
        try {
            // Any factory failure is wrapped in a DdsException that carries the domain ID.
            Entity = _factory.CreateParticipant(config.DomainId, config.Qos);
            IsLookupEntity = false;
        }
        catch (Exception e) {
            throw new DdsException($"Failed to create participant with domain ID {config.DomainId}", e);
        }
    }

    /// <summary>
    /// Initializes default Publisher and Subscriber for the DomainParticipant.
    /// </summary>
    private void InitializeDefaultEndpoints() {
        CreateDefaultPublisher();
        CreateDefaultSubscriber();
    }

    private void CreateDefaultPublisher() {
        // GetOrCreatePublisher caches this publisher under its configured name "". TryAdd then
        // stores the same instance under "DefaultPublisher" unless that key is already taken, so
        // the default-named overloads resolve to it.
        var publisher = GetOrCreatePublisher(new PublisherConfiguration(""));
        _ = _publishers.TryAdd("DefaultPublisher", publisher);
    }

    private void CreateDefaultSubscriber() {
        var subscriber = GetOrCreateSubscriber(new SubscriberConfiguration(""));
        _ = _subscribers.TryAdd("DefaultSubscriber", subscriber);
    }

    /// <summary>
    /// A null QoS or a missing entity throws; a QoS that the entity rejects is logged and returns
    /// false.
    /// </summary>
    public override bool SetQos(DomainParticipantQos qos) {
        if (qos is null)
            throw new ArgumentNullException(nameof(qos));

        if (Entity is null)
            throw new InvalidOperationException("Entity is not initialized");

        try {
            Entity.Qos = qos;
            return true;
        }
        catch (Exception ex) {
            WriteExceptionLog($"Failed to set QoS: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Unlike the typed overload, this one needs no entity. The resolved QoS is applied only when
    /// Entity exists, and true is returned either way; a profile that resolves to null is logged
    /// and gives false.
    /// </summary>
    public override bool SetQos(string profile) {
        try {
            var qos = QosResolver.GetDomainParticipantQos(profile)
                     ?? throw new InvalidOperationException($"Failed to get QoS for profile: {profile}");

            if (Entity is not null) {
                Entity.Qos = qos;
            }
            return true;
        }
        catch (Exception ex) {
            WriteExceptionLog($"Failed to set QoS from profile {profile}: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Returns null when there is no entity, the name is unknown, or the description is not a
    /// Topic&lt;T&gt;.
    /// </summary>
    Topic<T> IDomainParticipantProvider.LookupTopic<T>(string topicName) {
        return Entity?.LookupTopicDescription(topicName)
               as Topic<T>;
    }

    /// <summary>
    /// If the key already holds a TopicInstance of another T, GetOrAdd returns it without calling
    /// the factory, and the cast throws InvalidCastException.
    /// </summary>
    internal TopicInstance<T> GetOrCreateTopic<T>(TopicConfiguration config)
        where T : IEquatable<T> {
        return (TopicInstance<T>)_topics.GetOrAdd(
            config.TopicKey,
            key => {
                // This check covers an entry added by another thread after GetOrAdd saw the key as
                // missing. The error message says whether that entry was looked up or created.
                if (_topics.TryGetValue(key, out IDdsInstance existingInstance)) {
                    if (existingInstance is TopicInstance<T> typedInstance)
                        return typedInstance;

                    string source = existingInstance.IsLookupEntity
                        ? $"Topic with key {key} was looked up but has incorrect type."
                        : $"Topic with key {key} was created but has incorrect type.";

                    throw new InvalidOperationException($"{source} Expected {typeof(TopicInstance<T>).Name}, found {existingInstance.GetType().Name}");
                }

                try {
                    // If construction throws, the factory throws as well, so nothing is stored for
                    // the key.
                    return new TopicInstance<T>(this, config);
                }
                catch (Exception ex) {
                    throw new InvalidOperationException($"Failed to create Topic with key {key}: {ex.Message}", ex);
                }
            });
    }

    TopicInstance<T> IDomainParticipantProvider.GetOrCreateTopic<T>(TopicConfiguration config)
        => GetOrCreateTopic<T>(config);

    /// <summary>
    /// Runtime-type variant: it builds a TopicConfiguration from t, the names and the profile, then
    /// reflectively calls the interface's generic GetOrCreateTopic closed over t and casts the
    /// result to ITopic.
    /// </summary>
    public ITopic GetOrCreateTopic(Type t, string topicName = "", string typeName = "", string profile = "") {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
        return (ITopic)MethodBuilderFactory.Create(typeof(IDomainParticipantProvider), "GetOrCreateTopic")
                    .Generic(t)
                    .Arguments(typeof(TopicConfiguration))
                    .BindingFlags(flags)
                    .Instance(this)
                    .Call<object>(new TopicConfiguration(TopicKey.Create(t, topicName, typeName)).WithQos(profile));
    }

    Publisher IDomainParticipantProvider.LookupPublisher(string publisherName) {
        return Entity?.LookupPublisher(publisherName)
               as Publisher;
    }

    /// <summary>
    /// Keyed by publisher name only, so a later call with the same name returns the cached
    /// publisher and ignores its new QoS.
    /// </summary>
    internal PublisherInstance GetOrCreatePublisher(PublisherConfiguration config) {
        return _publishers.GetOrAdd(
            config.PublisherName,
            key => {
                if (_publishers.TryGetValue(key, out PublisherInstance existingInstance))
                    return existingInstance;

                try {
                    return new PublisherInstance(this, config);
                }
                catch (Exception ex) {
                    throw new InvalidOperationException($"Failed to create publisher with key {key}: {ex.Message}", ex);
                }
            });
    }

    /// <summary>
    /// The profile takes effect only when this call is the one that creates the publisher.
    /// </summary>
    public PublisherInstance GetOrCreatePublisher(string publisherName = "DefaultPublisher", string profile = "") {
        return GetOrCreatePublisher(new PublisherConfiguration(publisherName).WithQos(profile));
    }

    public DataWriterInstance<T> GetOrCreateDataWriter<T>(
            TopicKey topic,
            string profile = "",
            string publisherName = "DefaultPublisher")
        where T : class, IEquatable<T> {
        // The publisher is fetched with an empty profile; the caller's profile goes to the data
        // writer configuration instead.
        var publisherInstance = GetOrCreatePublisher(publisherName, "");

        return publisherInstance?.GetOrCreateDataWriter<T>(
            new DataWriterConfiguration(topic)
                .WithQos(profile));
    }

    public DataWriterInstance<T> GetOrCreateDataWriter<T>(
            string topicName = "",
            string typeName = "",
            string profile = "",
            string publisherName = "DefaultPublisher")
        where T : class, IEquatable<T> {

        var publisherInstance = GetOrCreatePublisher(publisherName, "");

        // The topic key is built from typeof(T) and the given names, which may be empty strings.
        return publisherInstance?.GetOrCreateDataWriter<T>(
            new DataWriterConfiguration(TopicKey.Create(typeof(T), topicName, typeName))
                .WithQos(profile));
    }

    /// <summary>
    /// Untyped variant; it delegates to the publisher's non-generic overload with the profile.
    /// </summary>
    public IDataWriter GetOrCreateDataWriter(TopicKey topic, string profile = "", string publisherName = "DefaultPublisher") {
        var publisherInstance = GetOrCreatePublisher(publisherName, "");

        return publisherInstance?.GetOrCreateDataWriter(topic, profile);
    }

    /// <summary>
    /// Returns false only when no writer is obtained. True means the value was handed to
    /// DataWriterInstance.Write, which returns quietly when the value or entity is null and sends
    /// only when a channel exists.
    /// </summary>
    public bool Write<T>(T value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher")
        where T : class, IEquatable<T> {

        var dwInstance = GetOrCreateDataWriter<T>(TopicKey.Create(typeof(T), topicName, typeName), profile, publisherName);

        if (dwInstance == null) return false;

        dwInstance?.Write(value);

        return true;
    }

    /// <summary>
    /// The topic type comes from the value's runtime type, so a null value returns false before any
    /// publisher or writer is created.
    /// </summary>
    public bool Write(object value, string topicName = "", string typeName = "", string profile = "", string publisherName = "DefaultPublisher") {
        var t = value?.GetType();

        if (t == null) return false;

        var dwInstance = GetOrCreateDataWriter(TopicKey.Create(t, topicName, typeName), profile, publisherName);

        if (dwInstance == null) return false;

        dwInstance.Write(value);

        return true;
    }

    /// <summary>
    /// The TopicKey overloads pass an empty profile, so a writer created here gets no profile QoS.
    /// </summary>
    public bool Write<T>(T value, TopicKey topic, string publisherName = "DefaultPublisher")
        where T : class, IEquatable<T> {

        var dwInstance = GetOrCreateDataWriter<T>(topic, "", publisherName);

        if (dwInstance is null) return false;

        dwInstance.Write(value);

        return true;
    }

    public bool Write(object value, TopicKey topic, string publisherName = "DefaultPublisher") {
        var dwInstance = GetOrCreateDataWriter(topic, "", publisherName);

        if (dwInstance is null) return false;

        dwInstance.Write(value);

        return true;
    }

    /// <summary>
    /// Same caching pattern as publishers, keyed by subscriber name; a cached subscriber is
    /// returned regardless of the new configuration.
    /// </summary>
    internal SubscriberInstance GetOrCreateSubscriber(SubscriberConfiguration config) {
        return _subscribers.GetOrAdd(
            config.SubscriberName,
            key => {
                if (_subscribers.TryGetValue(key, out SubscriberInstance existingInstance))
                    return existingInstance;

                try {
                    return new SubscriberInstance(this, config);
                }
                catch (Exception ex) {
                    throw new InvalidOperationException($"Failed to create subscriber with key {key}: {ex.Message}", ex);
                }
            });
    }

    Subscriber IDomainParticipantProvider.LookupSubscriber(string subscriberName) {
        return Entity?.LookupSubscriber(subscriberName)
               as Subscriber;
    }

    public SubscriberInstance GetOrCreateSubscriber(string subscriberName = "DefaultSubscriber", string profile = "") {
        return GetOrCreateSubscriber(new SubscriberConfiguration(subscriberName).WithQos(profile));
    }

    /// <summary>
    /// Teardown order is subscribers, then publishers, then topics, then whatever the native
    /// participant still holds. ToList takes a snapshot so concurrent changes cannot break
    /// enumeration. A failure on one item is logged and the loop continues, and each registry is
    /// cleared after its loop.
    /// </summary>
    protected override void DisposeContainedEntities() {
        try {
            foreach (KeyValuePair<string, SubscriberInstance> subscriber in _subscribers.ToList()) {
                try {
                    WriteLog($"Disposing Subscriber: {subscriber.Key}", LogLevel.Information);
                    subscriber.Value?.Dispose();
                }
                catch (Exception ex) {
                    WriteExceptionLog($"Error disposing Subscriber {subscriber.Key}: {ex.Message}", ex);
                }
            }
            _subscribers.Clear();

            foreach (KeyValuePair<string, PublisherInstance> publisher in _publishers.ToList()) {
                try {
                    WriteLog($"Disposing Publisher: {publisher.Key}", LogLevel.Information);
                    publisher.Value?.Dispose();
                }
                catch (Exception ex) {
                    WriteExceptionLog($"Error disposing Publisher {publisher.Key}: {ex.Message}", ex);
                }
            }
            _publishers.Clear();

            foreach (KeyValuePair<TopicKey, IDdsInstance> topic in _topics.ToList()) {
                try {
                    WriteLog($"Disposing Topic: {topic.Key}", LogLevel.Information);
                    topic.Value?.Dispose();
                }
                catch (Exception ex) {
                    WriteExceptionLog($"Error disposing Topic {topic.Key}: {ex.Message}", ex);
                }
            }
            _topics.Clear();

            try {
                WriteLog("Disposing DomainParticipant contained entities", LogLevel.Information);
                // Reaches entities created directly on the native participant that none of the
                // registries track.
                Entity?.DisposeContainedEntities();
            }
            catch (Exception ex) {
                WriteExceptionLog($"Error disposing DomainParticipant contained entities: {ex.Message}", ex);
            }
        }
        catch (Exception ex) {
            // Logged and rethrown, so a failure here stops the entity disposal that the Token runs
            // next.
            WriteExceptionLog($"Critical error during DisposeContainedEntities: {ex.Message}", ex);
            throw;
        }
    }
}
