using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.interfaces;
using ElviLor.Enc.Net.Transport.Channels;
using ElviLor.Enc.Net.Transport.Channels.internals;
using Microsoft.Extensions.Logging;
using Omg.Dds.Core;
using Rti.Dds.Domain;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

/// <summary>
/// Manages the lifecycle and operations of a DDS Subscriber entity within a domain.
/// This class handles subscriber creation, QoS configuration, and acts as a factory and container
/// for data readers. It maintains a registry of all data readers created within its scope and
/// provides methods for creating and managing data readers, including those with content filtering.
/// </summary>
/// <remarks>
/// The SubscriberInstance serves as a container and factory for data readers,
/// maintaining proper lifecycle and resource management of all its contained readers.
/// It uses a thread-safe dictionary to track all data readers created through
/// this subscriber, ensuring proper cleanup and resource management.
/// </remarks> 
public class SubscriberInstance
    : DdsInstance<SubscriberInstance, string, Subscriber, SubscriberQos>,
        ISubscriberProvider
{
    /// <summary>
    /// The domain participant provider that owns this subscriber
    /// </summary>
    private readonly IDomainParticipantProvider _provider;

    /// <summary>
    /// Thread-safe dictionary storing all data readers created by this subscriber.
    /// Maps topic keys to their corresponding data reader instances.
    /// </summary>
    private readonly ConcurrentDictionary<TopicKey, IDataReader> _dataReaders;

    /// <summary>
    /// Gets the unique identifier for this subscriber instance.
    /// </summary>
    public override string Key { get; init; }

    /// <summary>
    /// Gets the DDS channel associated with this subscriber
    /// </summary>
    public IDdsChannel Channel => _provider?.Channel;

    /// <summary>
    /// Internal self-reference for interface implementation
    /// </summary>
    SubscriberInstance ISubscriberProvider.Subscriber => this;

    /// <summary>
    /// Gets the Quality of Service configuration for this subscriber
    /// </summary>
    public override SubscriberQos? Qos => Entity?.Qos;

    /// <summary>
    /// Gets the domain ID where this subscriber operates
    /// </summary>
    int ISubscriberProvider.DomainId => _provider.DomainId;

    /// <summary>
    /// Gets the name identifier of this subscriber
    /// </summary>
    string ISubscriberProvider.SubscriberName => Key;

    /// <summary>
    /// Internal access to data readers collection
    /// </summary>
    ConcurrentDictionary<TopicKey, IDataReader> ISubscriberProvider.DataReaders => _dataReaders;

    /// <summary>
    /// Initializes a new instance of the SubscriberInstance class.
    /// This constructor is internal as subscribers should only be created through the DomainParticipantInstance.
    /// </summary>
    /// <param name="provider">The domain participant provider that will own this subscriber</param>
    /// <param name="config">Configuration parameters defining the subscriber's initial state and behavior</param>
    internal SubscriberInstance(IDomainParticipantProvider provider, SubscriberConfiguration config)
    {
        // The provider must be set first, because the lookup, the creation and the removal token
        // all read it during InitializeSubscriber.
        _provider = provider;
        Key = config.SubscriberName;
        // The logger is assigned before initialization so that the lookup and creation messages
        // are logged.
        Logger = InternalLoggerFactory.GetInstance($"Subscriber[{config.SubscriberName}]");
        // Readers enter this dictionary only through the GetOrCreateDataReader methods, never
        // through the interface's CreateDataReader.
        _dataReaders = new ConcurrentDictionary<TopicKey, IDataReader>();
        InitializeSubscriber(config);
    }

    /// <summary>
    /// Writes a log message with formatted subscriber context information
    /// </summary>
    /// <param name="domainId">Domain ID for logging context</param>
    /// <param name="name">Subscriber name</param>
    /// <param name="action">Description of the action being performed</param>
    private void WriteLogMessage(int domainId, string name, string action)
    {
        var message = $"[Domain: {domainId} SUBSCRIBER => {name}] {action}";
        WriteLog(message, LogLevel.Information);
    }

    /// <summary>
    /// Initializes the subscriber by either looking up an existing one or creating a new one.
    /// </summary>
    /// <param name="config">Configuration parameters for the subscriber</param>
    /// <exception cref="DdsException">Thrown when subscriber initialization fails</exception>
    private void InitializeSubscriber(SubscriberConfiguration config)
    {
        // Lookup comes first, so an existing subscriber with this name is reused and marked as a
        // lookup entity. A new one is created only when none is found.
        if (!TryLookupExistingSubscriber(config))
        {
            CreateNewSubscriber(config);
        }

        // Creation can leave Entity null without throwing when the participant has no entity. That
        // case becomes a DdsException here, before any token exists.
        if (Entity == null)
        {
            throw new DdsException($"Failed to initialize Subscriber {config.SubscriberName} Entity is null");
        }

        // Tokens are built only once Entity is non-null, so a constructor that throws sets up no
        // removal or cleanup.
        InitializeDisposable();
    }
    
    /// <summary>
    /// Initializes disposable resources and sets up cleanup actions for the subscriber.
    /// This method creates composite disposable for proper resource cleanup when the subscriber is disposed.
    /// Called once during initialization to set up tokens and cleanup actions.
    /// </summary>
    private void InitializeDisposable()
    {
        // The domain id is captured for logging by the later cleanup action. It is -1 when no
        // participant is reachable.
        var domainId = Entity?.DomainParticipant?.DomainId ?? INVALID_DOMAIN_ID;

        // Items are disposed in insertion order, so the key leaves the provider's Subscribers
        // dictionary before the entity is torn down.
        Token = new CompositeDisposable(
            CreateDictionaryRemovalToken(),
            CreateCleanupDisposable(domainId)
        );
    }
    
    /// <summary>
    /// Creates a cleanup disposable that executes the entity cleanup logic.
    /// This disposable is added to Token and will be executed when Token is disposed.
    /// </summary>
    /// <param name="domainId">The domain ID for logging purposes</param>
    /// <returns>A disposable that performs entity cleanup</returns>
    private IDisposable CreateCleanupDisposable(int domainId)
    {
        return Disposable.Create(() =>
        {
            // The exception CleanupEntity rethrows is logged again and swallowed, so disposing the
            // token does not fail here.
            try
            {
                CleanupEntity(domainId);
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Error during publisher cleanup: {ex.Message}", ex);
            }
            finally
            {
                // Entity is cleared even after a failed Dispose. Qos then reads null, and a
                // repeated cleanup returns early.
                Entity = null;
            }
        });
    }
    

    /// <summary>
    /// Performs the actual cleanup of the subscriber entity based on its ownership.
    /// Determines whether to dispose the entity or release a lookup reference.
    /// </summary>
    /// <param name="domainId">The domain ID for logging purposes</param>
    private void CleanupEntity(int domainId)
    {
        // A repeated cleanup is a no-op once Entity has been cleared.
        if (Entity == null) return;

        try
        {
            // Only a subscriber created by this instance is disposed. A looked-up one stays alive,
            // and only the released reference is logged.
            if (!IsLookupEntity)
            {
                WriteLogMessage(domainId, Key, "Disposing");
                Entity.Dispose();
                WriteLogMessage(domainId, Key, "Disposed successfully");
            }
            else
            {
                WriteLogMessage(domainId, Key, "Release Lookup Reference");
            }
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Error while disposing Publisher {Key}: {ex.Message}", ex);
            throw;
        }
    }
    
    /// <summary>
    /// Creates a dictionary removal token for the subscriber in the domain participant's subscribers collection
    /// </summary>
    /// <returns>A disposable token for subscriber cleanup</returns>
    private IDisposable CreateDictionaryRemovalToken()
    {
        // Disposing this token removes Key from the provider's Subscribers dictionary. A null
        // dictionary throws during construction.
        return new DictionaryRemovalToken<string, SubscriberInstance>(
            _provider.Subscribers ?? throw new InvalidOperationException("Provider Subscribers is null"),
            Key
        );
    }

    /// <summary>
    /// Attempts to find and use an existing subscriber in the provider.
    /// </summary>
    /// <param name="config">Configuration parameters for the subscriber</param>
    /// <returns>True if an existing subscriber was found and used, false otherwise</returns>
    /// <exception cref="DdsException">Thrown when type mismatch is detected</exception>
    private bool TryLookupExistingSubscriber(SubscriberConfiguration config)
    {
        // The lookup result is assigned directly. When it is null, CreateNewSubscriber replaces
        // it.
        Entity = _provider.LookupSubscriber(config.SubscriberName);
        if (Entity != null)
        {
            // A found subscriber whose QoS name differs from the requested name is rejected rather
            // than reused.
            if (Entity.Qos.SubscriberName.Name != config.SubscriberName)
            {
                throw new DdsException($"Type mismatch for topic {config.SubscriberName}. " +
                                       $"Expected: {config.SubscriberName} " +
                                       $"Found: {Entity.Qos.SubscriberName.Name}");
            }

            // This flag makes CleanupEntity skip disposing the shared subscriber.
            IsLookupEntity = true;
            WriteLogMessage(_provider.DomainId, config.SubscriberName, "Lookup Created");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates a new subscriber using the provider's participant.
    /// </summary>
    /// <param name="config">Configuration parameters for the subscriber</param>
    /// <exception cref="InvalidOperationException">Thrown when participant is not initialized</exception>
    /// <exception cref="DdsException">Thrown when subscriber creation fails</exception>
    private void CreateNewSubscriber(SubscriberConfiguration config)
    {
        // This check is outside the try block, so a missing participant is thrown as
        // InvalidOperationException without wrapping.
        if (_provider.Participant == null)
        {
            throw new InvalidOperationException("Participant is not initialized");
        }

        try
        {
            // A participant without an entity yields null here without an exception.
            // InitializeSubscriber rejects that null Entity.
            Entity = _provider.Participant.Entity?.CreateSubscriber(config.Qos);
            IsLookupEntity = false;
            WriteLogMessage(_provider.DomainId, config.SubscriberName, "Created");
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to create Subscriber {config.SubscriberName}", ex);
            throw new DdsException($"Failed to create Publisher {config.SubscriberName}", ex);
        }
    }

    /// <summary>
    /// Sets the QoS (Quality of Service) parameters for this subscriber.
    /// </summary>
    /// <param name="qos">The QoS settings to apply</param>
    /// <returns>True if QoS was successfully applied, false otherwise</returns>
    /// <exception cref="ArgumentNullException">Thrown when QoS is null</exception>
    /// <exception cref="InvalidOperationException">Thrown when entity is not initialized</exception>
    public override bool SetQos(SubscriberQos qos)
    {
        // Null input and a missing entity throw. Only a failure while assigning the QoS is logged
        // and returned as false.
        if (qos == null) throw new ArgumentNullException(nameof(qos));
        if (Entity == null) throw new InvalidOperationException("Entity is not initialized");

        try
        {
            Entity.Qos = qos;
            return true;
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to set QoS: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Configures subscriber QoS using a named profile from the QoS configuration file.
    /// </summary>
    /// <param name="profile">The name of the QoS profile to apply</param>
    /// <returns>True if the profile was successfully loaded and applied, false otherwise</returns>
    public override bool SetQos(string profile)
    {
        try
        {
            // A profile that resolves to null throws inside the try and yields false. With no
            // entity the call returns true, although nothing was applied.
            var newQos = QosResolver.GetSubscriberQos(profile)
                         ?? throw new InvalidOperationException($"Failed to get QoS for profile: {profile}");
            if (Entity != null)
            {
                Entity.Qos = newQos;
            }

            return true;
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to set QoS from profile {profile}: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Looks up an existing data reader for a specific topic type and key.
    /// </summary>
    /// <typeparam name="T">The message type of the data reader</typeparam>
    /// <param name="key">The topic key to look up</param>
    /// <returns>The data reader if found, null otherwise</returns>
    DataReader<T>? ISubscriberProvider.LookupDataReader<T>(TopicKey key)
    {
        // The lookup uses the topic name only; T supplies the data type.
        return Entity?.LookupDataReader<T>(key.TopicName);
    }

    /// <summary>
    /// Creates a new data reader for the specified topic.
    /// </summary>
    /// <typeparam name="T">The message type of the data reader</typeparam>
    /// <param name="key">The topic key for the new data reader</param>
    /// <param name="qos">Optional QoS settings for the data reader</param>
    /// <returns>The newly created data reader</returns>
    /// <exception cref="DdsException">Thrown when the topic is not found</exception>
    DataReader<T>? ISubscriberProvider.CreateDataReader<T>(TopicKey key, DataReaderQos? qos)
    {
        // Getting the topic may create it on the participant. A null result becomes a
        // DdsException.
        var topic = _provider.GetOrCreateTopic<T>(new TopicConfiguration(key)) ??
                    throw new DdsException($"Topic not Found {key}");

        // Explicit interface members are reachable only through the interface type, hence the cast
        // to call the ITopicDescription overload.
        return ((ISubscriberProvider)this).CreateDataReader<T>(topic.Entity, qos);
    }

    /// <summary>
    /// Creates a new data reader for the specified topic description.
    /// </summary>
    /// <typeparam name="T">The message type of the data reader</typeparam>
    /// <param name="topic">The topic description to attach the reader to</param>
    /// <param name="qos">Optional QoS settings for the data reader</param>
    /// <returns>The newly created data reader</returns>
    DataReader<T>? ISubscriberProvider.CreateDataReader<T>(ITopicDescription topic, DataReaderQos? qos)
    {
        // A null topic yields a null reader instead of an exception.
        if (topic == null)
        {
            return null;
        }

        // Each typed branch passes a concrete topic type to the typed CreateDataReader<T>
        // overload.
        if (topic is ContentFilteredTopic<T> contentFilteredTopic)
        {
            return Entity?.CreateDataReader<T>(contentFilteredTopic, qos);
        }

        if (topic is Topic<T> instance)
        {
            return Entity?.CreateDataReader<T>(instance, qos);
        }

        // The fallback creates an untyped reader and casts it to DataReader<T>, which throws
        // InvalidCastException if the types disagree. With no entity, the cast of null yields
        // null.
        return (DataReader<T>)Entity?.CreateDataReader(topic)!;
    }

    /// <summary>
    /// Gets an existing data reader or creates a new one for the specified configuration.
    /// Thread-safe implementation that ensures only one instance is created per topic key.
    /// </summary>
    /// <typeparam name="T">The message type that the data reader will handle</typeparam>
    /// <param name="config">Configuration parameters for the data reader</param>
    /// <returns>The existing or newly created data reader instance</returns>
    /// <exception cref="InvalidOperationException">Thrown when type mismatch is detected</exception>
    internal DataReaderInstance<T> GetOrCreateDataReader<T>(DataReaderConfiguration config) where T : class, IEquatable<T>
    {
        // ConcurrentDictionary.GetOrAdd may run the factory more than once under contention, but
        // only one reader is stored per key.
        return _dataReaders.GetOrAdd(
            config.TopicKey,
            key =>
            {
                // This re-checks inside the factory for a key added by another thread after
                // GetOrAdd found it missing. A reader of another type is reported, not replaced.
                if (_dataReaders.TryGetValue(key, out var reader))
                {
                    if (reader is DataReaderInstance<T> dataReader)
                    {
                        return dataReader;
                    }

                    var message = "";
                    if (reader is IDdsInstance ddsInstance)
                    {
                        message = ddsInstance.IsLookupEntity
                            ? $"DataReader with key {key} was looked up but has incorrect type."
                            : $"DataReader with key {key} was created but has incorrect type.";
                    }
                    else
                    {
                        message = $"DataReader with key {key} was created but has incorrect type.";
                    }

                    throw new InvalidOperationException(
                        $"{message} Expected {typeof(DataReader<T>).Name}, found {reader.GetType().Name}");
                }

                try
                {
                    // Constructor failures are rethrown with the key in the message, and the inner
                    // exception is kept.
                    return new DataReaderInstance<T>(this, config);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to create DataWriter with key {key}: {ex.Message}",
                        ex);
                }
            }) as DataReaderInstance<T>
            // GetOrAdd skips the factory for a key already held, so a reader of another type is
            // reported here.
            ?? throw new InvalidOperationException(
                $"DataReader with key {config.TopicKey} has incorrect type. Expected {typeof(Rti.Dds.Subscription.DataReader<T>).Name}");
    }
    
    /// <summary>
    /// Gets an existing data reader or creates a new one for the specified topic key and QoS profile.
    /// If a data reader already exists for the key, returns the existing instance.
    /// Otherwise, creates a new data reader with the specified configuration and caches it.
    /// </summary>
    /// <param name="topicKey">The topic key to identify the data reader</param>
    /// <param name="profile">The QoS profile name to apply when creating a new data reader (optional)</param>
    /// <returns>The existing or newly created data reader instance</returns>
    /// <exception cref="InvalidOperationException">Thrown when data reader creation fails</exception>
    public IDataReader GetOrCreateDataReader(TopicKey topicKey, string profile = "")
    {
        var dataReaderConfiguration = new DataReaderConfiguration(topicKey)
            .WithQos(profile);

        // There is no fast path outside GetOrAdd here. The profile matters only when the factory
        // actually creates a reader.
        return _dataReaders.GetOrAdd(
            dataReaderConfiguration.TopicKey,
            key =>
            {
                if (_dataReaders.TryGetValue(key, out var existingReader))
                {
                    return existingReader;
                }

                try
                {
                   // The generic argument comes from topicKey.TopicType at run time, through the
                   // non-public (ISubscriberProvider, DataReaderConfiguration) constructor.
                   return (IDataReader)ConstructorBuilderFactory
                        .Create(typeof(DataReaderInstance<>))
                        .Generic(topicKey.TopicType)
                        .Arguments(typeof(ISubscriberProvider),
                            typeof(DataReaderConfiguration))
                        .BindingFlags(BindingFlags.NonPublic | BindingFlags.Instance)
                        .New(this, dataReaderConfiguration);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to create DataReader with key {key}: {ex.Message}",
                        ex);
                }
            });
    }
    
    /// <summary>
    /// Gets an existing data reader or creates a new one for the specified topic and QoS profile.
    /// If a data reader already exists for the topic key, returns the existing instance.
    /// Otherwise, creates a new data reader with the specified topic and configuration and caches it.
    /// </summary>
    /// <param name="topic">The topic to create the data reader for</param>
    /// <param name="profile">The QoS profile name to apply when creating a new data reader (optional)</param>
    /// <returns>The existing or newly created data reader instance</returns>
    /// <exception cref="InvalidOperationException">Thrown when data reader creation fails</exception>
    public IDataReader GetOrCreateDataReader(ITopic topic, string profile = "")
    {
        // Readers are cached under topic.Key, so a content filtered topic gets its own entry,
        // separate from its related topic.
        return _dataReaders.GetOrAdd(
            topic.Key,
            key =>
            {
                if (_dataReaders.TryGetValue(key, out var existingReader))
                {
                   return existingReader;
                }
                try
                {
                    // The QoS is resolved only when a reader is actually created. A failure here
                    // is wrapped like a constructor failure.
                    var qos = QosResolver.GetDataReaderQos("", profile);
                    // This uses the non-public (ISubscriberProvider, ITopic, DataReaderQos)
                    // constructor, closed over topic.Key.TopicType.
                    return (IDataReader)ConstructorBuilderFactory
                        .Create(typeof(DataReaderInstance<>))
                        .Generic(topic.Key.TopicType)
                        .Arguments(typeof(ISubscriberProvider),
                            typeof(ITopic),typeof(DataReaderQos))
                        .BindingFlags(BindingFlags.NonPublic | BindingFlags.Instance)
                        .New(this, topic,qos);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to create DataReader with key {key}: {ex.Message}",
                        ex);
                }
            });
    }

    /// <summary>
    /// Disposes all contained entities (data readers) associated with this subscriber.
    /// This method ensures proper cleanup of all data readers managed by this subscriber.
    /// Extended with detailed logging for debugging and monitoring purposes.
    /// </summary>
    protected override void DisposeContainedEntities()
    {
        try
        {
            // A snapshot is iterated, so changes to the dictionary during disposal do not affect
            // which readers are visited.
            foreach (var reader in _dataReaders.ToList())
            {
                try
                {
                    WriteLog($"Disposing DataReader for topic: {reader.Key}", LogLevel.Information);

                    // Entries that are not IDdsInstance are logged but not disposed.
                    if (reader.Value is IDdsInstance ddsInstance)
                    {
                        ddsInstance.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one reader is logged and the loop goes on, so the other readers
                    // are still disposed.
                    WriteExceptionLog($"Error disposing DataReader for topic {reader.Key}: {ex.Message}", ex);
                }
            }

            try
            {
                WriteLog("Disposing Subscriber contained entities", LogLevel.Information);
                // After the wrapped readers, the DDS subscriber deletes every entity it still
                // contains, including readers never added to the dictionary.
                Entity?.DisposeContainedEntities();
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Error disposing Subscriber contained entities: {ex.Message}", ex);
            }
        }
        catch (Exception ex)
        {
            // Only errors outside the inner try blocks reach this catch. They are logged and
            // rethrown.
            WriteExceptionLog($"Critical error during DisposeContainedEntities: {ex.Message}", ex);
            throw;
        }
    }
}
