/*
 * Wraps one typed DDS DataReader for a topic key, obtained either by looking up a reader the
 * subscriber provider already has or by creating a new one. The configuration path tries the
 * lookup first and creates only on a miss, while the topic-plus-QoS path always creates. Once
 * Entity is set, InitializeDisposable builds Token from a DictionaryRemovalToken over the
 * provider's DataReaders and a cleanup action that disposes the reader only when this instance
 * created it. QoS can be replaced directly or through a named profile. The observable helpers
 * forward to extension methods, passing the provider's Channel.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Omg.Dds.Core;
using System.Reactive.Disposables;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Extensions;
using ElviLor.Enc.Net.Transport.Channels.internals;
using Rti.Dds.Core;
using Rti.Dds.Subscription;

namespace ElviLor.Enc.Net;

internal class DataReaderInstance<T> 
    : DdsInstance<DataReaderInstance<T>, TopicKey, DataReader<T>, DataReaderQos>
    , IDataReader
    where T : class, IEquatable<T>
{
    /// <summary>
    /// The provider supplies everything initialization and cleanup read: Subscriber, DomainId,
    /// SubscriberName, the DataReaders map, Channel, and the lookup and create calls.
    /// </summary>
    private readonly ISubscriberProvider _provider;

    public override TopicKey Key { get; init; }

    public string Name => this.Key.TopicName;
    public string TypeName => this.Key.TypeName;

    /// <summary>
    /// Read from the live entity, so this is null before a reader exists and again after the
    /// cleanup action sets Entity to null.
    /// </summary>
    public override DataReaderQos? Qos => this.Entity?.Qos;
    public AnyDataReader? Reader => this.Entity;
    #region Construct
    /// <summary>
    /// Key must be assigned before InitializeDataReader, because CreateDictionaryRemovalToken
    /// builds its token from Key during initialization.
    /// </summary>
    internal DataReaderInstance(ISubscriberProvider provider, DataReaderConfiguration config)
    {
        this._provider = provider;
        this.Key = config.TopicKey;
        Logger = InternalLoggerFactory.GetInstance($"DataReader {config.TopicName}::{config.TypeName}");

        InitializeDataReader(config);
    }

    internal DataReaderInstance(ISubscriberProvider provider, ITopic topic, DataReaderQos qos)
    {
        this._provider = provider;
        this.Key = topic.Key;
        Logger = InternalLoggerFactory.GetInstance($"DataReader {this.Key.TopicName}::{this.Key.TypeName}");

        // This path never tries a lookup: it always creates a new reader, which is then disposed
        // on cleanup.
        InitializeDataReader(topic, qos);
    }
    
    /// <summary>
    /// For example, domain 0, subscriber "Sub", topic "Track" and type "TrackType" log "[Domain: 0
    /// Subscriber: Sub DATAREADER =&gt; Track::TrackType] Created" at Information level.
    /// </summary>
    private void WriteLogMessage(int domainId, string? subscriberName, string topicName, string typeName, string action)
    {
        var message = $"[Domain: {domainId} Subscriber: {subscriberName} DATAREADER => {topicName}::{typeName}] {action}";
        WriteLog(message, LogLevel.Information);
    }

    private void ValidateConfiguration(DataReaderConfiguration config)
    {
        if (config.TopicKey == null) throw new ArgumentException("TopicKey cannot be null", nameof(config));
        if (config.Qos == null) throw new ArgumentException("QoS settings cannot be null", nameof(config));
    }

    /// <summary>
    /// A failed create already throws DdsException from CreateNewDataReader; the null check covers
    /// a create that returned null without throwing. Token is built only after an entity exists.
    /// </summary>
    private void InitializeDataReader(ITopic topic, DataReaderQos qos)
    {
        this.CreateNewDataReader(topic, qos);
        if (this.Entity == null) throw new DdsException($"Failed to initialize DataReader {topic.Name}: Entity is null");
        // Setup cleanup handlers
        this.InitializeDisposable(this._provider.DomainId, topic.Name, topic.TypeName);
    }

    /// <summary>
    /// When the lookup finds a reader whose type name matches, it is reused and flagged as a lookup
    /// entity, so cleanup leaves it undisposed.
    /// </summary>
    private void InitializeDataReader(DataReaderConfiguration config)
    {
        if (!this.TryLookupExistingDataReader(config))
        {
            this.CreateNewDataReader(config);
        }
        if (this.Entity == null) throw new DdsException($"Failed to initialize DataReader {config.TopicName}: Entity is null");
        
        // Setup cleanup handlers
        this.InitializeDisposable(this._provider.DomainId, config.TopicName, config.TypeName);
    }

    /// <summary>
    /// Disposing Token disposes both members: the map-removal token keyed by Key and the reader
    /// cleanup action.
    /// </summary>
    private void InitializeDisposable(int domainId, string topicName, string typeName)
    {
        // The subscriber name is captured now, so the cleanup log lines use the name as it was at
        // initialization.
        var subscriberName = this._provider.SubscriberName;
        this.Token = new CompositeDisposable
        {
            this.CreateDictionaryRemovalToken(),
            this.CreateCleanupDisposable(domainId, subscriberName, topicName, typeName),
        };
    }

    /// <summary>
    /// Exceptions from CleanupEntity are logged here and not propagated. The finally block clears
    /// Entity even when disposal fails, so a later SetQos throws InvalidOperationException.
    /// </summary>
    private IDisposable CreateCleanupDisposable(int domainId, string? subscriberName, string topicName, string typeName)
    {
        return Disposable.Create(() =>
        {
            try
            {
                CleanupEntity(domainId, subscriberName, topicName, typeName);
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Error during DataReader cleanup: {ex.Message}", ex);
            }
            finally
            {
                this.Entity = null;
            }
        });
    }

    /// <summary>
    /// Returns early when Entity is already null, as after an earlier cleanup. A looked-up reader
    /// is not disposed because this instance did not create it; only the release is logged.
    /// </summary>
    private void CleanupEntity(int domainId, string? subscriberName, string topicName, string typeName)
    {
        if (this.Entity == null) return;

        try
        {
            if (!this.IsLookupEntity)
            {
                WriteLogMessage(domainId, subscriberName, topicName, typeName, "Disposing");
                this.Entity.Dispose();
                WriteLogMessage(domainId, subscriberName, topicName, typeName, "Disposed successfully");
            }
            else
            {
                WriteLogMessage(domainId, subscriberName, topicName, typeName, "Release Lookup Reference");
            }
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Error while disposing DataReader {topicName}: {ex.Message}", ex);
            // The rethrown exception is caught by the wrapper in CreateCleanupDisposable, which
            // logs it a second time and then clears Entity.
            throw;
        }
    }

    /// <summary>
    /// A null DataReaders map throws InvalidOperationException during construction, after Entity
    /// has already been set.
    /// </summary>
    private IDisposable CreateDictionaryRemovalToken()
    {
        return new DictionaryRemovalToken<TopicKey, IDataReader>(
            this._provider.DataReaders ?? throw new InvalidOperationException("Provider DataReaders is null"),
            Key);
    }

    /// <summary>
    /// Entity takes the lookup result even when it is null. On a type mismatch, e.g. config type
    /// "A" with a found reader of type "B", this throws DdsException "Expected: A, Found: B";
    /// Entity stays set and no Token is built.
    /// </summary>
    private bool TryLookupExistingDataReader(DataReaderConfiguration config)
    {
        this.Entity = this._provider.LookupDataReader<T>(config.TopicKey);
        if (this.Entity != null)
        {
            if (this.Entity.TopicDescription.TypeName != config.TypeName)
            {
                throw new DdsException(
                    $"Type mismatch for DataReader {config.TopicName}. " +
                    $"Expected: {config.TypeName}, Found: {this.Entity.TopicDescription.TypeName}");
            }
            this.IsLookupEntity = true;
            WriteLogMessage(this._provider.DomainId, this._provider.SubscriberName, config.TopicName, config.TypeName, "Lookup Created");
            return true;
        }
        return false;
    }

    /// <summary>
    /// The Subscriber check sits outside the try, so it surfaces as a plain
    /// InvalidOperationException. Any failure inside CreateDataReader is wrapped in DdsException
    /// with the original as the inner exception.
    /// </summary>
    private void CreateNewDataReader(ITopic topic, DataReaderQos qos)
    {
        if (this._provider.Subscriber == null) throw new InvalidOperationException("Subscriber is not initialized");

        try
        {
            this.Entity = this._provider.CreateDataReader<T>(topic.Topic, qos);
            this.IsLookupEntity = false;
            WriteLogMessage(this._provider.DomainId, this._provider.SubscriberName, topic.Name, topic.TypeName, "Created");

        }
        catch (Exception ex)
        {
            throw new DdsException($"Failed to create DataReader {topic.Name}::{topic.TypeName}", ex);
        }
    }
    /// <summary>
    /// Same as the topic overload, but the reader is created from config.TopicKey and config.Qos
    /// instead of a topic object.
    /// </summary>
    private void CreateNewDataReader(DataReaderConfiguration config)
    {
        if (this._provider.Subscriber == null) throw new InvalidOperationException("Subscriber is not initialized");

        try
        {
            this.Entity = this._provider.CreateDataReader<T>(config.TopicKey, config.Qos);
            this.IsLookupEntity = false;
            WriteLogMessage(this._provider.DomainId, this._provider.SubscriberName, config.TopicName, config.TypeName, "Created");

        }
        catch (Exception ex)
        {
            throw new DdsException($"Failed to create DataReader {config.TopicName}::{config.TypeName}", ex);
        }
    }
    #endregion
    #region QoS Management
    /// <summary>
    /// A null argument or a missing entity throws. A rejected QoS assignment is logged and returns
    /// false, so callers can tell misuse apart from a refused change.
    /// </summary>
    public override bool SetQos(DataReaderQos qos)
    {
        if (qos == null) throw new ArgumentNullException(nameof(qos));
        if (this.Entity == null) throw new InvalidOperationException("Entity is not initialized");

        try
        {
            this.Entity.Qos = qos;
            return true;
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to set QoS: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// The profile is resolved against this reader's topic name. An unknown profile throws inside
    /// the try and is therefore reported as false, not as an exception.
    /// </summary>
    public override bool SetQos(string profile)
    {
        if (string.IsNullOrEmpty(profile)) throw new ArgumentException("Profile cannot be null or empty", nameof(profile));
        if (this.Entity == null) throw new InvalidOperationException("Entity is not initialized");

        try
        {
            var qos = QosResolver.GetDataReaderQos(this.Key.TopicName, profile)
                     ?? throw new InvalidOperationException($"Failed to get QoS for profile: {profile}");
            
            this.Entity.Qos = qos;
            return true;
        }
        catch (Exception ex)
        {
            WriteExceptionLog($"Failed to set QoS from profile {profile}: {ex.Message}", ex);
            return false;
        }
    }

    #endregion Qos

    #region Observable

    /// <summary>
    /// Each observable helper passes the provider's Channel. Note that the forwarded calls take
    /// isNewSample before condition, the reverse of the public parameter order.
    /// </summary>
    public IObservable<TSample> DataAvailable<TSample>(QueryCondition? condition = null,
                                                       bool isNewSample = true,
                                                       CancellationToken token = default)
                                                       where TSample : class, IEquatable<TSample>, new()
        => this.DataAvailable<TSample>(this._provider.Channel, isNewSample, condition, token);

    /// <summary>
    /// The samples are buffered over bufferTime before they are emitted.
    /// </summary>
    public IObservable<TSample> DataAvailableBuffered<TSample>(TimeSpan bufferTime,
                                                               QueryCondition? condition = null,
                                                               bool isNewSample = true,
                                                               CancellationToken token = default)
                                                               where TSample : class, IEquatable<TSample>, new()
        => this.DataAvailableBuffered<TSample>(bufferTime, this._provider.Channel, isNewSample, condition, token);

    /// <summary>
    /// Emissions are throttled by throttleTime.
    /// </summary>
    public IObservable<TSample> DataAvailableThrottled<TSample>(TimeSpan throttleTime,
                                                                QueryCondition? condition = null,
                                                                bool isNewSample = true,
                                                                CancellationToken token = default)
                                                                where TSample : class, IEquatable<TSample>, new()
        => this.DataAvailableThrottled<TSample>(throttleTime, this._provider.Channel, isNewSample, condition, token);

    /// <summary>
    /// Applies buffering and throttling together, using both time spans.
    /// </summary>
    public IObservable<TSample> DataAvailableBufferedAndThrottled<TSample>(TimeSpan bufferTime,
                                                                           TimeSpan throttleTime,
                                                                           QueryCondition? condition = null,
                                                                           bool isNewSample = true,
                                                                           CancellationToken token = default)
                                                                           where TSample : class, IEquatable<TSample>, new()
        => this.DataAvailableBufferedAndThrottled<TSample>(bufferTime, throttleTime, this._provider.Channel, isNewSample, condition, token);
    #endregion

    /// <summary>
    /// Nothing is contained here; the reader itself is released through Token.
    /// </summary>
    protected override void DisposeContainedEntities() { }
}
