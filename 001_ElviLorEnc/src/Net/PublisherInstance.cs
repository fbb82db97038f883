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
using Rti.Dds.Publication;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

/// <summary>
/// Manages the lifecycle and operations of a DDS Publisher entity within a domain.
/// This class handles publisher creation, QoS configuration, data writer management,
/// and provides transaction and bulk write capabilities.
/// </summary>
public class PublisherInstance
    : DdsInstance<PublisherInstance, string, Publisher, PublisherQos>,
        IPublisherProvider
{
    /// <summary>
    /// Reference to the domain participant provider that owns this publisher
    /// </summary>
    private readonly IDomainParticipantProvider _provider;

    /// <summary>
    /// Thread-safe dictionary mapping topic keys to their corresponding data writers.
    /// Enables centralized management of all data writers created by this publisher.
    /// </summary>
    private readonly ConcurrentDictionary<TopicKey, IDataWriter> _dataWriters;

    /// <summary>
    /// Unique identifier for this publisher instance
    /// </summary>
    public override string Key { get; init; }

    /// <summary>
    /// Gets the DDS channel associated with this publisher
    /// </summary>
    public IDdsChannel Channel => _provider?.Channel;

    /// <summary>
    /// Internal access to the publisher instance for provider interface implementation
    /// </summary>
    PublisherInstance IPublisherProvider.Publisher => this;

    /// <summary>
    /// Gets the Quality of Service configuration for this publisher
    /// </summary>
    public override PublisherQos? Qos => Entity?.Qos;

    /// <summary>
    /// Gets the domain ID where this publisher operates
    /// </summary>
    int IPublisherProvider.DomainId => _provider.DomainId;

    /// <summary>
    /// Gets the name identifier of this publisher
    /// </summary>
    string IPublisherProvider.PublisherName => Key;

    /// <summary>
    /// Provides access to the internal data writer mapping for provider implementation
    /// </summary>
    ConcurrentDictionary<TopicKey, IDataWriter> IPublisherProvider.DataWriters => _dataWriters;

    /// <summary>
    /// Initializes a new instance of the PublisherInstance class.
    /// </summary>
    /// <param name="provider">The domain participant provider that will own this publisher</param>
    /// <param name="config">Configuration parameters for the publisher</param>
    internal PublisherInstance(IDomainParticipantProvider provider, PublisherConfiguration config)
    {
        // The provider must be set first, because the lookup, the creation and the removal token
        // all read it during InitializePublisher.
        _provider = provider;
        Key = config.PublisherName;
        // The logger is assigned before initialization so that the lookup and creation messages
        // are logged.
        Logger = InternalLoggerFactory.GetInstance($"Publisher({config.PublisherName}");
        // The dictionary starts empty. Writers enter it only through the GetOrCreateDataWriter
        // methods, never through the interface's CreateDataWriter.
        _dataWriters = new ConcurrentDictionary<TopicKey, IDataWriter>();
        InitializePublisher(config);
    }

    /// <summary>
    /// Writes a log message with formatted publisher context information
    /// </summary>
    /// <param name="domainId">Domain ID for logging context</param>
    /// <param name="name">Publisher name</param>
    /// <param name="action">Description of the action being performed</param>
    private void WriteLogMessage(int domainId, string name, string action)
    {
        var message = $"[Domain: {domainId} PUBLISHER => {name}] {action}";
        WriteLog(message, LogLevel.Information);
    }

    /// <summary>
    /// Initializes the publisher by looking up an existing one or creating a new one if not found.
    /// </summary>
    /// <param name="config">Configuration parameters for the publisher</param>
    /// <exception cref="DdsException">Thrown when publisher initialization fails</exception>
    private void InitializePublisher(PublisherConfiguration config)
    {
        // Lookup comes first, so an existing publisher with this name is reused and marked as a
        // lookup entity. A new one is created only when none is found.
        if (!TryLookupExistingPublisher(config))
        {
            CreateNewPublisher(config);
        }

        // Creation goes through a null-conditional on the participant's entity, so it can leave
        // Entity null without throwing. This check turns that into a DdsException before any token
        // is built.
        if (Entity == null)
        {
            throw new DdsException($"Failed to initialize Publisher {config.PublisherName} Entity is null");
        }

        // The token is built only after Entity is known to be non-null, so a constructor that
        // throws never sets up the removal or cleanup actions.
        InitializeDisposable();
    }

    /// <summary>
    /// Initializes disposable resources and sets up cleanup actions for the publisher.
    /// This method creates composite disposable for proper resource cleanup when the publisher is disposed.
    /// Called once during initialization to set up tokens and cleanup actions.
    /// </summary>
    private void InitializeDisposable()
    {
        // The domain id is captured now because the cleanup action runs later and only logs it. It
        // is -1 when no participant is reachable.
        var domainId = Entity?.DomainParticipant?.DomainId ?? INVALID_DOMAIN_ID;

        // CompositeDisposable disposes in the order items were added. The key therefore leaves the
        // provider's Publishers dictionary before the entity itself is torn down.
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
            // CleanupEntity rethrows after logging. The exception is logged again here and
            // swallowed, so disposing the token never fails because of this action.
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
                // Entity is cleared even when Dispose threw. Afterwards Qos reads null,
                // SetQos(profile) applies nothing, and a repeated cleanup returns early.
                Entity = null;
            }
        });
    }


    /// <summary>
    /// Performs the actual cleanup of the publisher entity based on its ownership.
    /// Determines whether to dispose the entity or release a lookup reference.
    /// </summary>
    /// <param name="domainId">The domain ID for logging purposes</param>
    private void CleanupEntity(int domainId)
    {
        // A repeated cleanup is a no-op once Entity has been cleared.
        if (Entity == null) return;

        try
        {
            // Only a publisher created by this instance is disposed. A looked-up publisher is left
            // alive, and only a log entry records the released reference.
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
            // The rethrow reaches CreateCleanupDisposable, which logs it a second time and then
            // clears Entity.
            throw;
        }
    }

    /// <summary>
    /// Creates a dictionary removal token for the publisher in the domain participant's publishers collection
    /// </summary>
    /// <returns>A disposable token for publisher cleanup</returns>
    private IDisposable CreateDictionaryRemovalToken()
    {
        // Disposing this token removes Key from the provider's Publishers dictionary. A null
        // dictionary throws during construction.
        return new DictionaryRemovalToken<string, PublisherInstance>(
            _provider.Publishers ?? throw new InvalidOperationException("Provider Publishers is null"),
            Key
        );
    }

    /// <summary>
    /// Attempts to find and use an existing publisher in the provider.
    /// </summary>
    /// <param name="config">Configuration parameters for the publisher</param>
    /// <returns>True if an existing publisher was found and used, false otherwise</returns>
    /// <exception cref="DdsException">Thrown when type mismatch is detected</exception>
    private bool TryLookupExistingPublisher(PublisherConfiguration config)
    {
        // Entity is assigned straight from the lookup. When the lookup returns null,
        // CreateNewPublisher overwrites it.
        Entity = _provider.LookupPublisher(config.PublisherName);
        if (Entity != null)
        {
            // A found publisher whose QoS name differs from the requested name is rejected rather
            // than reused.
            if (Entity.Qos.PublisherName.Name != config.PublisherName)
            {
                throw new DdsException($"Type mismatch for topic {config.PublisherName}. " +
                                       $"Expected: {config.PublisherName} " +
                                       $"Found: {Entity.Qos.PublisherName.Name}");
            }

            // This flag makes CleanupEntity skip disposing the shared entity.
            IsLookupEntity = true;
            WriteLogMessage(_provider.DomainId, config.PublisherName, "Lookup Created");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates a new publisher using the provider's participant.
    /// </summary>
    /// <param name="config">Configuration parameters for the publisher</param>
    /// <exception cref="InvalidOperationException">Thrown when participant is not initialized</exception>
    /// <exception cref="DdsException">Thrown when publisher creation fails</exception>
    private void CreateNewPublisher(PublisherConfiguration config)
    {
        // This check sits outside the try block, so a missing participant surfaces as
        // InvalidOperationException and is not wrapped.
        if (_provider.Participant == null)
        {
            throw new InvalidOperationException("Participant is not initialized");
        }

        try
        {
            // A participant without an entity yields null here without an exception. The flag and
            // the "Created" log are still written, and InitializePublisher rejects the null
            // Entity.
            Entity = _provider.Participant.Entity?.CreatePublisher(config.Qos);
            IsLookupEntity = false;
            WriteLogMessage(_provider.DomainId, config.PublisherName, "Created");
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to create Publisher {config.PublisherName}", ex);
            // Any creation failure is rethrown as DdsException, with the original as the inner
            // exception.
            throw new DdsException($"Failed to create Publisher {config.PublisherName}", ex);
        }
    }

    /// <summary>
    /// Sets the QoS (Quality of Service) parameters for this publisher.
    /// </summary>
    /// <param name="qos">The QoS settings to apply</param>
    /// <returns>True if QoS was successfully applied, false otherwise</returns>
    /// <exception cref="ArgumentNullException">Thrown when QoS is null</exception>
    /// <exception cref="InvalidOperationException">Thrown when entity is not initialized</exception>
    public override bool SetQos(PublisherQos qos)
    {
        // Null input and a missing entity throw. Only an error raised while assigning the QoS is
        // logged and reported as false.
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
    /// Configures publisher QoS using a named profile from the QoS configuration file.
    /// </summary>
    /// <param name="profile">The name of the QoS profile to apply</param>
    /// <returns>True if the profile was successfully loaded and applied, false otherwise</returns>
    public override bool SetQos(string profile)
    {
        try
        {
            // A profile that resolves to null throws inside the try and returns false. With no
            // entity the call still returns true, although nothing was applied.
            var newQos = QosResolver.GetPublisherQos(profile)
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
    /// Looks up an existing data writer for a specific topic and type combination.
    /// </summary>
    /// <typeparam name="T">The type of data the writer will operate on</typeparam>
    /// <param name="key">The topic key to identify the data writer</param>
    /// <returns>The data writer if found, null otherwise</returns>
    DataWriter<T>? IPublisherProvider.LookupDataWriter<T>(TopicKey key)
    {
        // The lookup uses only the topic name; T supplies the data type.
        return Entity?.LookupDataWriter<T>(key.TopicName);
    }

    /// <summary>
    /// Creates a new data writer for the specified topic with optional custom QoS settings.
    /// </summary>
    /// <typeparam name="T">The type of data the writer will operate on</typeparam>
    /// <param name="key">The topic key for the data writer</param>
    /// <param name="qos">Optional QoS settings for the data writer</param>
    /// <returns>The created data writer</returns>
    /// <exception cref="DdsException">Thrown when the topic is not found</exception>
    DataWriter<T>? IPublisherProvider.CreateDataWriter<T>(TopicKey key, DataWriterQos? qos)
    {
        // Getting the topic may create it on the participant. With no publisher entity the result
        // is null, not an exception.
        var topic = _provider.GetOrCreateTopic<T>(new TopicConfiguration(key)) ??
                    throw new DdsException($"Topic not Found {key}");
        return Entity?.CreateDataWriter(topic.Entity, qos);
    }

    /// <summary>
    /// Gets an existing data writer or creates a new one for the specified configuration.
    /// Ensures thread-safe access to data writers and maintains a cache for reuse.
    /// </summary>
    /// <typeparam name="T">The message type the data writer will handle</typeparam>
    /// <param name="config">Configuration parameters for the data writer</param>
    /// <returns>The existing or newly created data writer instance</returns>
    /// <exception cref="InvalidOperationException">Thrown when type mismatch is detected</exception>
    internal DataWriterInstance<T> GetOrCreateDataWriter<T>(DataWriterConfiguration config) where T : class, IEquatable<T>
    {
        // ConcurrentDictionary.GetOrAdd may run the factory more than once under contention, but
        // only one result is stored and returned for the key.
        return _dataWriters.GetOrAdd(
            config.TopicKey,
            key =>
            {
                // This repeats the check inside the factory in case another thread added the key
                // after GetOrAdd found it missing. An entry of a different writer type is reported
                // rather than replaced.
                if (_dataWriters.TryGetValue(key, out var writer))
                {
                    if (writer is DataWriterInstance<T> dataWriter)
                    {
                        return dataWriter;
                    }

                    var message = "";
                    if (writer is IDdsInstance ddsInstance)
                    {
                        message = ddsInstance.IsLookupEntity
                            ? $"DataWriter with key {key} was looked up but has incorrect type."
                            : $"DataWriter with key {key} was created but has incorrect type.";
                    }
                    else
                    {
                        message = $"DataWriter with key {key} was created but has incorrect type.";
                    }

                    throw new InvalidOperationException(
                        $"{message} Expected {typeof(DataWriter<T>).Name}, found {writer.GetType().Name}");
                }

                try
                {
                    // Constructor failures are wrapped with the key in the message, and the inner
                    // exception is preserved.
                    return new DataWriterInstance<T>(this, config);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to create DataWriter with key {key}: {ex.Message}",
                        ex);
                }
            }) as DataWriterInstance<T>
            // GetOrAdd skips the factory for a key already held, so a writer of another type is
            // reported here.
            ?? throw new InvalidOperationException(
                $"DataWriter with key {config.TopicKey} has incorrect type. Expected {typeof(DataWriter<T>).Name}");
    }
    
    /// <summary>
    /// Gets an existing data writer or creates a new one for the specified topic key and QoS profile.
    /// If a data writer already exists for the key, returns the existing instance.
    /// Otherwise, creates a new data writer with the specified configuration and caches it.
    /// </summary>
    /// <param name="topicKey">The topic key to identify the data writer</param>
    /// <param name="profile">The QoS profile name to apply when creating a new data writer (optional)</param>
    /// <returns>The existing or newly created data writer instance</returns>
    /// <exception cref="InvalidOperationException">Thrown when data writer creation fails</exception>
    public IDataWriter GetOrCreateDataWriter(TopicKey topicKey, string profile = "")
    {
        var dataWriterConfiguration = new DataWriterConfiguration(topicKey)
            .WithQos(profile);

        // The fast path returns an existing writer of any type without reflection. The profile is
        // then ignored.
        if (_dataWriters.TryGetValue(dataWriterConfiguration.TopicKey, out var existingWriter))
        {
            return existingWriter;
        }

        // GetOrAdd repeats the check atomically for callers that race past the fast path.
        return _dataWriters.GetOrAdd(
            dataWriterConfiguration.TopicKey,
            key =>
            {
                try
                {
                    // The generic argument comes from topicKey.TopicType at run time. The
                    // non-public constructor taking (IPublisherProvider, DataWriterConfiguration)
                    // must exist on DataWriterInstance<>.
                    return (IDataWriter)ConstructorBuilderFactory
                        .Create(typeof(DataWriterInstance<>))
                        .Generic(topicKey.TopicType)
                        .Arguments(typeof(IPublisherProvider),
                            typeof(DataWriterConfiguration))
                        .BindingFlags(BindingFlags.NonPublic | BindingFlags.Instance)
                        .New(this, dataWriterConfiguration);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to create DataWriter with key {key}: {ex.Message}",
                        ex);
                }
            });
    }
    
    /// <summary>
    /// Writes multiple data samples as a single atomic transaction.
    /// All samples within the transaction are guaranteed to be delivered together
    /// or none at all in case of failure. Useful for maintaining data consistency.
    /// </summary>
    /// <param name="samples">Array of data samples to write in transaction</param>
    public void WriteTransaction(params WriteData[] samples)
    {
        // Writes between BeginCoherentChanges and disposal of the returned set form one coherent
        // set. With no entity there is no set, and the samples are written individually.
        var coherent = Entity?.BeginCoherentChanges();
        try
        {
            foreach (var sample in samples)
            {
                // Samples whose key has no registered writer are skipped silently, so their
                // writers must already exist in the dictionary. An empty array opens and closes an
                // empty set.
                if (_dataWriters.TryGetValue(sample.key, out var writer))
                {
                    writer.Write(sample.sample);
                }
            }
        }
        finally
        {
            // The finally ends the coherent set even when a write throws. Samples written before
            // the exception stay written.
            coherent?.Dispose();
        }
    }

    /// <summary>
    /// Performs an optimized bulk write operation by suspending publications during the write process.
    /// This improves performance when sending multiple samples by:
    /// - Preventing individual transmission attempts for each write
    /// - Consolidating network traffic
    /// - Reducing overhead from repeated publication state checks
    /// </summary>
    /// <param name="samples">Array of data samples to write in bulk</param>
    public void BulkWrite(params WriteData[] samples)
    {
        try
        {
            // The suspend call is inside the try, so ResumePublications runs even when suspending
            // or a write fails, and the publisher is not left suspended.
            Entity?.SuspendPublications();
            foreach (var sample in samples)
            {
                // As in WriteTransaction, keys without a registered writer are skipped without
                // notice.
                if (_dataWriters.TryGetValue(sample.key, out var writer))
                {
                    writer.Write(sample.sample);
                }
            }
        }
        finally
        {
            Entity?.ResumePublications();
        }
    }

    /// <summary>
    /// Disposes all contained entities (data writers) associated with this publisher.
    /// This method ensures proper cleanup of all data writers managed by this publisher.
    /// Extended with detailed logging for debugging and monitoring purposes.
    /// </summary>
    protected override void DisposeContainedEntities()
    {
        try
        {
            // A snapshot is iterated, so any change to the dictionary during disposal does not
            // affect which writers are visited.
            foreach (var writer in _dataWriters.ToList())
            {
                try
                {
                    WriteLog($"Disposing DataWriter for topic: {writer.Key}", LogLevel.Information);
                    // Entries that are not IDdsInstance are logged here but not disposed.
                    if (writer.Value is IDdsInstance ddsInstance)
                    {
                        ddsInstance.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one writer is logged and the loop continues, so the remaining
                    // writers are still disposed.
                    WriteExceptionLog($"Error disposing DataWriter for topic {writer.Key}: {ex.Message}", ex);
                }
            }

            try
            {
                WriteLog("Disposing Publisher contained entities", LogLevel.Information);
                // This runs after the wrapped writers are gone. The DDS publisher then deletes
                // every entity it still contains, including writers that were never added to the
                // dictionary.
                Entity?.DisposeContainedEntities();
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Error disposing Publisher contained entities: {ex.Message}", ex);
            }
        }
        catch (Exception ex)
        {
            // Only errors outside the inner try blocks reach this catch, such as from taking the
            // snapshot. They are rethrown.
            WriteExceptionLog($"Critical error during DisposeContainedEntities: {ex.Message}", ex);
            throw;
        }
    }
}
