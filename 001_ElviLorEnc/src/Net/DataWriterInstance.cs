using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Extensions;
using ElviLor.Enc.Net.Transport.Channels.internals;

using Omg.Dds.Core;
using Rti.Dds.Publication;

using System.Reactive.Disposables;

namespace ElviLor.Enc.Net;

/// <summary>
/// Wraps one DataWriter for a topic key, either found through the publisher or created on it. Only
/// a created writer is disposed on cleanup; a looked-up one is just released.
/// </summary>
public class DataWriterInstance<T>
    : DdsInstance<DataWriterInstance<T>, TopicKey, DataWriter<T>, DataWriterQos>,
        IDataWriter
    where T : class, IEquatable<T> {

    private readonly IPublisherProvider _provider;
    public override TopicKey Key { get; init; }

    public string Name => Key.TopicName;

    public string TypeName => Key.TypeName;

    /// <summary>
    /// Null once the instance is disposed, because the cleanup step clears Entity.
    /// </summary>
    public override DataWriterQos Qos => Entity?.Qos;

    /// <summary>
    /// Gets the underlying DataWriter instance.
    /// </summary>
    public AnyDataWriter Writer => Entity;

    /// <summary>
    /// Initializes a new DataWriter with entity lookup or creation logic.
    /// </summary>
    /// <param name="provider">The publisher provider.</param>
    /// <param name="config">The DataWriter configuration.</param>
    internal DataWriterInstance(IPublisherProvider provider, DataWriterConfiguration config) {
        _provider = provider;
        Key = config.TopicKey;
        // The logger is named from topic and type, so two writers on one topic with different
        // types log under different names.
        Logger = InternalLoggerFactory.GetInstance($"DataWriter {config.TopicName}::{config.TypeName}", false, null);
        InitializeDataWriter(config);
    }

    private void WriteLogMessage(int domainId, string publisherName, string topicName, string typeName, string action) {
        var logMsg = $"[Domain: {domainId} Publisher: {publisherName} DATAWRITER => {topicName}::{typeName}] {action}";
        Logger?.Info(logMsg);
    }

    /// <summary>
    /// Initializes DataWriter entity by looking up existing one or creating new one.
    /// </summary>
    /// <param name="config">DataWriter configuration.</param>
    private void InitializeDataWriter(DataWriterConfiguration config) {
        // Lookup comes first so that an existing writer for the same key is reused rather than
        // duplicated. Creation runs only when the lookup returns null.
        if (!TryLookupExistingDataWriter(config)) {
            CreateNewDataWriter(config);
        }

        // Both paths can leave Entity null without throwing, so this check keeps a half-built
        // instance from ever getting a disposal token.
        if (Entity is null)
            throw new DdsException($"Failed to initialize DataWriter {config.TopicName}: Entity is null");

        InitializeDisposable(config);
    }

    private void InitializeDisposable(DataWriterConfiguration config) {
        var domainId = _provider.DomainId;
        var publisherName = _provider.PublisherName;
        var topicName = config.TopicName;
        var typeName = config.TypeName;

        // The dictionary removal token is listed first and is disposed before the entity cleanup,
        // so the writer leaves the provider's map before its entity is disposed.
        Token = new CompositeDisposable([
                CreateDictionaryRemovalToken(),
                CreateCleanupDisposable(domainId, publisherName, topicName, typeName)
            ]);
    }

    /// <summary>
    /// Creates disposable object that cleans up DataWriter entity.
    /// </summary>
    private IDisposable CreateCleanupDisposable(int domainId, string publisherName, string topicName, string typeName) {
        // Cleanup errors are logged and not rethrown here. This lets disposal of the composite
        // finish even when the entity's Dispose fails.
        return Disposable.Create(() => {
            try {
                CleanupEntity(domainId, publisherName, topicName, typeName);
            }
            catch (Exception ex) {
                WriteExceptionLog($"Error during DataWriter cleanup: {ex.Message}", ex);
            }
            finally {
                // Entity is cleared even when cleanup throws, so later Write calls see null and
                // return without touching a disposed writer.
                Entity = null; // Always clear reference
            }
        });
    }

    /// <summary>
    /// Performs the actual entity cleanup logic.
    /// </summary>
    /// <param name="domainId">Domain ID for logging.</param>
    /// <param name="publisherName">Publisher name for logging.</param>
    /// <param name="topicName">Topic name for logging.</param>
    /// <param name="typeName">Type name for logging.</param>
    private void CleanupEntity(int domainId, string publisherName, string topicName, string typeName) {
        // A second disposal, or one after a failed initialization, finds Entity null and does
        // nothing.
        if (Entity == null)
            return;

        try {
            // A looked-up writer is owned elsewhere, so only the reference is dropped. Disposing
            // it would break its other users.
            if (!IsLookupEntity) {
                WriteLogMessage(domainId, publisherName, topicName, typeName, "Disposing");
                Entity.Dispose();
                WriteLogMessage(domainId, publisherName, topicName, typeName, "Disposed successfully");
            }
            else {
                WriteLogMessage(domainId, publisherName, topicName, typeName, "Release Lookup Reference");
            }
        }
        catch (Exception ex) {
            WriteExceptionLog($"Error while disposing DataWriter {topicName}: {ex.Message}", ex);
            // The rethrow reaches the catch in CreateCleanupDisposable, which logs the error a
            // second time and then clears Entity.
            throw;
        }
    }

    /// <summary>
    /// Creates dictionary removal token for cleanup.
    /// </summary>
    /// <returns>Dictionary removal token.</returns>
    private IDisposable CreateDictionaryRemovalToken() {
        // Fails fast while the instance is being built, so a provider without a writer map is
        // never paired with a half-registered instance.
        var writers = _provider.DataWriters
            ?? throw new InvalidOperationException("Provider DataWriters is null");

        return new DictionaryRemovalToken<TopicKey, IDataWriter>(writers, Key);
    }

    /// <summary>
    /// Attempts to find existing DataWriter with matching parameters.
    /// </summary>
    /// <param name="config">DataWriter configuration holding the topic and type names.</param>
    /// <returns>True if existing DataWriter found and validated, otherwise false.</returns>
    private bool TryLookupExistingDataWriter(DataWriterConfiguration config) {
        Entity = _provider.LookupDataWriter<T>(config.TopicKey);

        if (Entity == null)
            return false;

        // A writer found under the same key but bound to another type name cannot carry T samples,
        // so it is rejected rather than reused.
        if (Entity.Topic.TypeName != config.TypeName) {
            throw new DdsException($"Type mismatch for DataWriter {config.TopicName}. " +
                         $"Expected: {config.TypeName}, Found: {Entity.Topic.TypeName}");
        }

        // Marks the entity as not owned, which makes CleanupEntity skip Dispose.
        IsLookupEntity = true;
        WriteLogMessage(_provider.DomainId, _provider.PublisherName, config.TopicName, config.TypeName, "Lookup Created");
        return true;
    }

    /// <summary>
    /// Creates new DataWriter with specified topic and QoS.
    /// </summary>
    private void CreateNewDataWriter(DataWriterConfiguration config) {
        // Checked before the try block, so a missing publisher surfaces as an
        // InvalidOperationException instead of being wrapped in a DdsException.
        if (_provider.Publisher == null)
            throw new InvalidOperationException("Publisher is not initialized");

        try {
            Entity = _provider.CreateDataWriter<T>(config.TopicKey, config.Qos);
            IsLookupEntity = false;
            WriteLogMessage(_provider.DomainId, _provider.PublisherName, config.TopicName, config.TypeName, "Created");
        }
        catch (Exception e) {
            // Any creation failure is wrapped with the topic and type names, for example "Failed
            // to create DataWriter Foo::Bar".
            throw new DdsException($"Failed to create DataWriter {config.TopicName}::{config.TypeName}", e);
        }
    }

    /// <summary>
    /// Null input and an uninitialized entity throw, but a QoS that the entity rejects only returns
    /// false after logging.
    /// </summary>
    public override bool SetQos(DataWriterQos qos) {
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

    public override bool SetQos(string profile) {
        if (string.IsNullOrEmpty(profile))
            throw new ArgumentException("Profile cannot be null or empty", nameof(profile));

        if (Entity is null)
            throw new InvalidOperationException("Entity is not initialized");

        try {
            // Looks up the profile QoS by this writer's topic name. A missing profile is turned
            // into an exception and reported as false.
            var qos = QosResolver.GetDataWriterQos(Key.TopicName, profile)
                     ?? throw new InvalidOperationException($"Failed to get QoS for profile: {profile}");

            Entity.Qos = qos;
            return true;
        }
        catch (Exception ex) {
            WriteExceptionLog($"Failed to set QoS from profile {profile}: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Writes a sample using the DataWriter.
    /// </summary>
    /// <param name="message">The sample to write.</param>
    /// <returns>This DataWriterInstance for method chaining.</returns>
    public IDataWriter Write(object message) {
        // A null sample or a disposed writer is silently ignored. The instance is still returned
        // so call chains continue.
        if (message is null || Entity is null)
            return this;

        // Samples go through the provider's transport channel rather than straight to Entity.
        // Without a channel, nothing is written.
        if (_provider?.Channel is not null)
            DataWriterEventExtensions.Write(this, message, _provider.Channel);

        return this;
    }

    /// <summary>
    /// Writes a sample using the DataWriter.
    /// </summary>
    /// <param name="message">The sample to write.</param>
    /// <returns>This DataWriterInstance for method chaining.</returns>
    public IDataWriter Write<TSample>(TSample message)
        where TSample : class, IEquatable<TSample> {
        if (message is null || Entity is null)
            return this;

        if (_provider?.Channel is not null)
            DataWriterEventExtensions.Write<TSample>(this, message, _provider.Channel);

        return this;
    }

    /// <summary>
    /// Flushes all pending write operations.
    /// </summary>
    /// <returns>This DataWriterInstance for method chaining.</returns>
    public IDataWriter Flush() {
        if (_provider?.Channel is not null)
            DataWriterEventExtensions.Flush(this, _provider.Channel);

        return this;
    }

    /// <summary>
    /// Writes a sample and immediately flushes the DataWriter.
    /// </summary>
    /// <param name="message">The sample to write and flush.</param>
    /// <returns>This DataWriterInstance for method chaining.</returns>
    public IDataWriter WriteAndFlush(object message) {
        if (message is null || Entity is null)
            return this;

        if (_provider?.Channel is not null)
            DataWriterEventExtensions.WriteAndFlush(this, message, _provider.Channel);

        return this;
    }

    public IDataWriter WriteAndFlush<TValue>(TValue message)
        where TValue : class, IEquatable<TValue> {
        if (message is null || Entity is null)
            return this;

        if (_provider?.Channel is not null)
            DataWriterEventExtensions.WriteAndFlush(this, message, _provider.Channel);

        return this;
    }

    /// <summary>
    /// Waits for asynchronous publishing to complete within the specified timeout.
    /// </summary>
    /// <param name="duration">The maximum time to wait for completion.</param>
    public void WaitForAsynchronousPublishing(TimeSpan duration) {
        // Does nothing once the entity is cleared.
        Entity?.WaitForAsynchronousPublishing(duration);
    }

    /// <summary>
    /// No contained entities for DataWriter.
    /// </summary>
    protected override void DisposeContainedEntities() {
        // DataWriter has no sub-entities to dispose
    }

    public Type DataType() => Key.TopicType;
}
