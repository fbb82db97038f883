using System;
using System.Reactive.Disposables;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Transport.Channels;
using ElviLor.Enc.Net.Transport.Channels.internals;
using Microsoft.Extensions.Logging;
using Rti.Dds.Domain;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

/// <summary>
/// Manages the lifecycle and operations of a DDS Content Filtered Topic entity within a domain.
/// This class encapsulates the creation and management of content filtered topics,
/// providing methods for applying filters, managing filter parameters, and handling resource cleanup.
/// </summary>
/// <typeparam name="T">The message type associated with the content filtered topic</typeparam>
public class ContentFilteredTopicInstance<T> : IFilteredTopic
    where T : IEquatable<T>
{
    /// <summary>
    /// Tracks whether this instance has been disposed to prevent multiple disposal attempts
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Composite disposable token that manages resource cleanup.
    /// Ensures proper disposal of all resources when the instance is disposed.
    /// </summary>
    private IDisposable? Token;

    /// <summary>
    /// The domain participant provider that owns this content filtered topic.
    /// Used as the parent context for creating the DDS content filtered topic entity.
    /// </summary>
    private readonly IDomainParticipantProvider _provider;

    /// <summary>
    /// The source topic instance that this filtered topic is based on.
    /// The content filter is applied to this underlying topic.
    /// </summary>
    private readonly TopicInstance<T> _relatedTopic;

    /// <summary>
    /// Gets the parent DomainParticipant instance that owns this content filtered topic.
    /// </summary>
    public DomainParticipantInstance? Participant => _provider?.Participant;

    /// <summary>
    /// Gets the underlying ContentFilteredTopic DDS entity.
    /// </summary>
    public ContentFilteredTopic<T>? Entity { get; internal set; }

    /// <summary>
    /// Gets the topic description, returns the content filtered topic entity.
    /// </summary>
    public ITopicDescription? Topic => Entity;

    /// <summary>
    /// Gets the unique identifier for this content filtered topic instance, combining topic name and type.
    /// </summary>
    public TopicKey Key { get; init; }

    /// <summary>
    /// Gets the name of the content filtered topic as defined in the DDS system.
    /// </summary>
    public string Name => Entity?.Name ?? string.Empty;

    /// <summary>
    /// Gets the type name of the data that flows through this content filtered topic.
    /// </summary>
    public string TypeName => Entity?.TypeName ?? string.Empty;

    /// <summary>
    /// Logger instance for this content filtered topic operations
    /// </summary>
    protected IInternalLogger? Logger { get; init; }

    /// <summary>
    /// The filter currently applied to this content filtered topic, which determines
    /// which data samples are passed to readers.
    /// </summary>
    public Filter? Filter => Entity?.Filter;

    /// <summary>
    /// Writes a log message with formatted topic context information
    /// </summary>
    /// <param name="domainId">Domain ID for logging context</param>
    /// <param name="topicName">Name of the content filtered topic</param>
    /// <param name="typeName">Type name of the content filtered topic</param>
    /// <param name="action">Description of the action being performed</param>
    private void WriteLogMessage(int domainId, string topicName, string typeName, string action)
    {
        var message = $"[Domain: {domainId} TOPIC => {topicName}::{typeName}] {action}";
        Logger?.Log(LogLevel.Information, message);
    }

    /// <summary>
    /// Initializes a new instance of the ContentFilteredTopicInstance class.
    /// </summary>
    /// <param name="provider">The domain participant provider that will own this content filtered topic</param>
    /// <param name="relatedTopic">The source topic instance that this filtered topic will be based on</param>
    /// <param name="filter">The content filter to apply</param>
    /// <param name="topicName">Optional custom name for the content filtered topic</param>
    internal ContentFilteredTopicInstance(IDomainParticipantProvider provider, 
        TopicInstance<T> relatedTopic,
        Filter filter, string topicName = "")
    {
        _provider = provider;
        _relatedTopic = relatedTopic;
        // An empty or null name defaults to "filtered_" plus the related topic's name, so
        // "Position" becomes "filtered_Position".
        topicName = string.IsNullOrEmpty(topicName) ? "filtered_" + relatedTopic.Name : topicName;
        // The key combines the related topic's data type with the filtered name. It therefore
        // differs from the related topic's key, while GetDataType still reports the related
        // topic's type.
        Key = TopicKey.Create(relatedTopic.Key.TopicType, topicName);
        // With no participant or participant entity, Entity stays null and nothing throws. Name
        // and TypeName then read empty, Filter reads null, and Expression and Parameters do
        // nothing.
        Entity = _provider.Participant?.Entity?.CreateContentFilteredTopic<T>(topicName, relatedTopic, filter);
        InitializeDisposable();
    }

    /// <summary>
    /// Initializes disposable resources and sets up cleanup actions for the topic.
    /// </summary>
    private void InitializeDisposable()
    {
        // The domain id is kept for the cleanup log only. It is -1 when the topic was not created.
        var domainId = Entity?.DomainParticipant?.DomainId ?? -1;
        var topicName = Key.TopicName;
        var typeName = Key.TypeName;

        // Items are disposed in insertion order, so the key leaves the related topic's
        // filtered-topic dictionary before the entity is disposed.
        Token = new CompositeDisposable(
            CreateDictionaryRemovalToken(),
            CreateCleanupDisposable(domainId, topicName, typeName)
        );
    }

    private IDisposable CreateDictionaryRemovalToken()
    {
        // The key is removed from the related topic's ContentFilteredTopics, not from any
        // participant-level collection.
        return new DictionaryRemovalToken<TopicKey, IFilteredTopic>(
            _relatedTopic.ContentFilteredTopics ?? throw new InvalidOperationException("Provider Topics is null"),
            Key
        );
    }

    /// <summary>
    /// Creates a cleanup disposable that executes the entity cleanup logic.
    /// </summary>
    /// <param name="domainId">The domain ID for logging purposes</param>
    /// <param name="topicName">The topic name for logging purposes</param>
    /// <param name="typeName">The topic type name for logging purposes</param>
    /// <returns>A disposable that performs entity cleanup</returns>
    private IDisposable CreateCleanupDisposable(int domainId, string topicName, string typeName)
    {
        return Disposable.Create(() =>
        {
            try
            {
                CleanupEntity(domainId, topicName, typeName);
            }
            catch (Exception ex)
            {
                // The exception CleanupEntity rethrows is logged again and swallowed, so disposing
                // the token does not fail here.
                Logger?.Error("Error during topic cleanup: " + ex.Message, ex);
            }
            finally
            {
                // Entity is cleared even after a failed Dispose, so a repeated cleanup returns
                // early.
                Entity = null;
            }
        });
    }
    
    private void CleanupEntity(int domainId, string topicName, string typeName)
    {
        // Unlike the publisher and subscriber, there is no lookup case, so an existing entity is
        // always disposed here.
        if (Entity == null) return;
        
        try
        {
            WriteLogMessage(domainId, topicName, typeName, "Disposing");
            Entity.Dispose();
            WriteLogMessage(domainId, topicName, typeName, "Disposed successfully");
        }
        catch (Exception ex)
        {
            Logger?.Error($"Error while disposing topic {topicName}: {ex.Message}", ex);
            throw;
        }
    }
    
    /// <summary>
    /// Gets the Type representing the data type of this content filtered topic's underlying topic.
    /// </summary>
    /// <returns>A Type instance representing the message type T of the related topic</returns>
    public Type GetDataType()
    {
        return Key.TopicType;
    }

    /// <summary>
    /// Applies a content filter expression to this filtered topic, determining what data
    /// will be passed to readers based on the filter criteria.
    /// </summary>
    /// <param name="expression">The filter expression in DDS query language.
    /// Example: "x &gt;= 100" or "latitude BETWEEN -90 AND 90"</param>
    /// <returns>This instance for method chaining</returns>
    public IFilteredTopic Expression(string expression)
    {
        if (Entity == null) return this;
        // The new Filter carries only the expression. Parameters are applied by a later call to
        // Parameters.
        Entity.Filter = new Filter(expression);
        return this;
    }

    /// <summary>
    /// Sets the parameters to be used with the current filter expression.
    /// This allows for parameterized filter expressions where the parameters can be dynamically adjusted.
    /// </summary>
    /// <param name="parameters">Parameters to be substituted in the filter expression.
    /// The parameters must be strings in quotes in the expression, e.g. 'myvalue'.
    /// Example: 'active', 'position' would be used in an expression like "status = %0 AND category = %1"</param>
    /// <returns>This instance for method chaining</returns>
    public IFilteredTopic Parameters(params string[] parameters)
    {
        if (Entity == null) return this;
        // Parameters are matched by position to %0, %1 and so on in the current expression.
        Entity.FilterParameters = parameters;
        return this;
    }

    /// <summary>
    /// Implicitly converts from ContentFilteredTopicInstance to AnyContentFilteredTopic
    /// </summary>
    /// <param name="instance">The instance to convert</param>
    public static implicit operator AnyContentFilteredTopic?(ContentFilteredTopicInstance<T> instance)
    {
        // A null Entity converts to null.
        return instance.Entity;
    }
    
    /// <summary>
    /// Implicitly converts from ContentFilteredTopicInstance to ContentFilteredTopic
    /// </summary>
    /// <param name="instance">The instance to convert</param>
    public static implicit operator ContentFilteredTopic<T>?(ContentFilteredTopicInstance<T> instance)
    {
        return instance.Entity;
    }

    #region IDisposable Implementation

    /// <summary>
    /// Destructor
    /// </summary>
    ~ContentFilteredTopicInstance()
    {
        // The finalizer passes false, so the token is not disposed from the finalizer thread; only
        // the flag is set.
        Dispose(false);
    }
    
    /// <summary>
    /// Releases all resources used by the ContentFilteredTopicInstance.
    /// Ensures proper cleanup of DDS content filtered topic resources and internal disposables.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // Finalization is suppressed only after the token has been disposed.
        GC.SuppressFinalize(this);
    }

    
    /// <summary>
    /// Releases unmanaged and optionally managed resources used by the ContentFilteredTopicInstance.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Later calls skip the token, so disposal runs at most once.
        if (!_isDisposed)
        {
            if (disposing)
            {
                Token?.Dispose();
                Token = null;

            }
        }
        _isDisposed = true;
    }

    /// <summary>
    /// Creates a new filtered topic with the specified name and expression, keeping track
    /// of the relationship to this original topic.
    /// </summary>
    /// <param name="topicName">Name for the new filtered topic</param>
    /// <param name="expression">Filter expression defining what data will be received</param>
    /// <param name="parameters">Optional parameters for the filter expression</param>
    /// <returns>A new ContentFilteredTopic that filters data from this topic</returns>
    public IFilteredTopic WithFilter(string topicName, string expression, params string[] parameters)
    {
        // The new filtered topic is built on the related topic, not on this filtered one, and the
        // related topic keeps track of it.
        return _relatedTopic.WithFilter(topicName,expression,parameters);
    }

    #endregion
}
