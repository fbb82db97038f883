/*
 * Wraps one DDS Topic<T> and the content-filtered topics derived from it. The constructor
 * validates the configuration and reuses a topic already registered under the same name (marked as
 * a lookup) or creates a new one with the configured QoS, throwing if neither yields an entity. It
 * then builds a composite token that removes this instance's key from the provider's Topics
 * dictionary and releases the DDS entity. WithFilter caches filtered topics per key, and
 * DisposeContainedEntities disposes them when this topic is disposed. QoS can be replaced directly
 * or resolved from a named profile; a failure inside the entity assignment is logged and reported
 * as false rather than thrown.
 */
using System.Collections.Concurrent;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Transport.Channels.internals;
using Microsoft.Extensions.Logging;
using Omg.Dds.Core;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// DDS Topic의 생명주기와 필터링된 Topic 관리, 그리고 QoS 정책을 제어하는 클래스
    /// </summary>
    public class TopicInstance<T> : DdsInstance<TopicInstance<T>, TopicKey, Topic<T>, TopicQos>, ITopic
        where T : IEquatable<T>
    {
        #region Properties
        /// <summary>
        /// Source of the participant, the domain id, topic lookup and the shared Topics dictionary
        /// that the removal token edits.
        /// </summary>
        private readonly IDomainParticipantProvider _provider;
        /// <summary>
        /// Filtered topics keyed by this topic's type and the filtered topic name; concurrent so
        /// WithFilter and disposal can run from different threads.
        /// </summary>
        private readonly ConcurrentDictionary<TopicKey, IFilteredTopic> _contentFilteredTopics;

        /// <summary>
        /// 이 Topic이 속한 DomainParticipant 인스턴스를 가져옵니다.
        /// </summary>
        public DomainParticipantInstance? Participant => _provider?.Participant;

        /// <summary>
        /// DDS Topic 객체를 가져옵니다.
        /// </summary>
        public ITopicDescription? Topic => Entity;

        /// <summary>
        /// Topic의 이름을 가져옵니다.
        /// </summary>
        public string Name => Entity?.Name ?? Key.TopicType.Name;

        /// <summary>
        /// Topic의 타입 이름을 가져옵니다.
        /// </summary>
        public string TypeName => Entity?.TypeName ?? string.Empty;

        /// <summary>
        /// Topic의 고유 키를 가져옵니다.
        /// </summary>
        public override TopicKey Key { get; init; } = null!;

        /// <summary>
        /// Topic의 QoS(Quality of Service) 정책을 가져옵니다.
        /// </summary>
        public override TopicQos? Qos => Entity?.Qos;

        /// <summary>
        /// 필터링된 Topic을 저장하는 딕셔너리를 가져옵니다.
        /// </summary>
        internal ConcurrentDictionary<TopicKey, IFilteredTopic> ContentFilteredTopics => _contentFilteredTopics;
        #endregion

        /// <summary>
        /// Topic 인스턴스를 초기화합니다.
        /// </summary>
        internal TopicInstance(IDomainParticipantProvider provider, TopicConfiguration config)
        {
            _provider = provider;
            // Key is taken from the config before validation, so a null TopicKey is still caught
            // by ValidateConfiguration just after.
            Key = config.TopicKey;
            ValidateConfiguration(config);
            Logger = InternalLoggerFactory.GetInstance($"Topic {config.TopicName}::{config.TypeName}");
            // The filter cache must exist before InitializeTopic, which may throw and leave the
            // instance half built.
            _contentFilteredTopics = new ConcurrentDictionary<TopicKey, IFilteredTopic>();
            // Runs last because the removal token it builds reads Key and _provider, and its log
            // calls use Logger.
            InitializeTopic(config);
        }

        private void WriteLogMessage(int domainId, string topicName, string typeName, string action)
        {
            // Produces lines such as "[Domain: 0 TOPIC => Track::TrackType] Created".
            string logMessage = $"[Domain: {domainId} TOPIC => {topicName}::{typeName}] {action}";
            WriteLog(logMessage);
        }

        /// <summary>
        /// All four settings are required; an empty string counts as missing for the two names, and
        /// each failure throws ArgumentException naming config.
        /// </summary>
        private void ValidateConfiguration(TopicConfiguration config)
        {
            if (string.IsNullOrEmpty(config.TopicName))
                throw new ArgumentException("TopicName cannot be null or empty", nameof(config));

            if (string.IsNullOrEmpty(config.TypeName))
                throw new ArgumentException("TypeName cannot be null or empty", nameof(config));

            if (config.TopicKey is null)
                throw new ArgumentException("TopicKey cannot be null", nameof(config));

            if (config.Qos is null)
                throw new ArgumentException("QoS settings cannot be null", nameof(config));
        }

        private void InitializeTopic(TopicConfiguration config)
        {
            // Lookup comes first so a topic already registered under this name is shared instead
            // of created a second time.
            if (!TryLookupExistingTopic(config))
            {
                CreateNewTopic(config);
            }

            // Entity가 null이면 예외 발생
            if (Entity is null)
                throw new DdsException($"Failed to initialize Topic {config.TopicName}: Entity is null");

            // Entity가 초기화된 후 InitializeDisposable 호출
            InitializeDisposable(config);
        }

        private void InitializeDisposable(TopicConfiguration config)
        {
            // The domain id is captured now because cleanup runs after Entity may be gone; -1 is
            // used when no participant is reachable.
            int domainId = Entity?.DomainParticipant?.DomainId ?? INVALID_DOMAIN_ID;
            string topicName = config.TopicName;
            string typeName = config.TypeName;

            // Both disposables are combined into the Token that the base Dispose releases, so
            // dictionary removal and entity cleanup happen together.
            Token = new System.Reactive.Disposables.CompositeDisposable(
                CreateDictionaryRemovalToken(),
                CreateCleanupDisposable(domainId, topicName, typeName)
            );
        }

        /// <summary>
        /// Disposable.Create runs its action at most once, so repeated disposal does not dispose
        /// the entity twice.
        /// </summary>
        private IDisposable CreateCleanupDisposable(int domainId, string topicName, string typeName) =>
            System.Reactive.Disposables.Disposable.Create(() =>
            {
                try
                {
                    CleanupEntity(domainId, topicName, typeName);
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed here so disposing the composite token does
                    // not fail.
                    WriteExceptionLog($"Error during topic cleanup: {ex.Message}", ex);
                }
                finally
                {
                    // Cleared in finally so IsInitialized reports false even when disposing the
                    // entity failed.
                    Entity = null!;
                }
            });

        private void CleanupEntity(int domainId, string topicName, string typeName)
        {
            // Nothing to release if initialization never produced an entity.
            if (Entity is null) return;

            try
            {
                // Only a topic this instance created is disposed; a looked-up topic gets just a
                // log line.
                if (!IsLookupEntity)
                {
                    WriteLogMessage(domainId, topicName, typeName, "Disposing");
                    Entity!.Dispose();
                    WriteLogMessage(domainId, topicName, typeName, "Disposed successfully");
                }
                else
                {
                    WriteLogMessage(domainId, topicName, typeName, "Release Lookup Reference");
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Error while disposing topic {topicName}: {ex.Message}", ex);
                // Rethrown so the caller in CreateCleanupDisposable can still clear Entity.
                throw;
            }
        }
        protected override void DisposeContainedEntities()
        {
            try
            {
                // ToList takes a snapshot so WithFilter adding entries meanwhile cannot disturb
                // the loop; each filtered topic is disposed in its own try so one failure does not
                // stop the rest.
                foreach (var pair in _contentFilteredTopics.ToList())
                {
                    try
                    {
                        WriteLog($"Disposing ContentFilteredTopic for topic: {pair.Key}");
                        (pair.Value as IDisposable)?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog($"Error disposing ContentFilteredTopic for topic {pair.Key}: {ex.Message}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Critical error during DisposeContainedEntities: {ex.Message}", ex);
                throw;
            }
        }

        private IDisposable CreateDictionaryRemovalToken()
        {
            // The key registered here is removed from the provider's Topics when the token is
            // disposed; a null dictionary throws during construction.
            return new DictionaryRemovalToken<TopicKey, IDdsInstance>(
                _provider.Topics ?? throw new InvalidOperationException("Provider Topics is null"),
                Key
            );
        }

        private bool TryLookupExistingTopic(TopicConfiguration config)
        {
            // Reuses a topic already registered by name on the participant; a null result means
            // none exists yet.
            Entity = _provider!.LookupTopic<T>(config.TopicName);
            if (Entity != null)
            {
                // A name match with a different type name cannot be shared, so it is rejected
                // instead of silently reused.
                if (Entity.TypeName != config.TypeName)
                {
                    throw new DdsException(
                        $"Type mismatch for topic {config.TopicName}. " +
                        $"Expected: {config.TypeName}, Found: {Entity.TypeName}");
                }

                IsLookupEntity = true;
                WriteLogMessage(_provider.DomainId, config.TopicName, config.TypeName, "Lookup Created");
                return true;
            }
            return false;
        }

        private void CreateNewTopic(TopicConfiguration config)
        {
            // Creating a topic needs a live participant, unlike the lookup path.
            if(_provider?.Participant is null)
                throw new InvalidOperationException("Participant is not initialized");
            try
            {
                Entity = _provider.Participant.Entity?.CreateTopic<T>(
                     config.TopicName,
                         config.TypeName,
                         config.Qos);
                IsLookupEntity = false;
                WriteLogMessage(_provider.DomainId, config.TopicName, config.TypeName, "Created");
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Failed to create Topic {config.TopicName}: {ex.Message}", ex);
                // The original exception is kept as the inner exception of the DdsException.
                throw new DdsException($"Failed to create Topic {config.TopicName}", ex);
            }
        }

        /// <summary>
        /// 필터 표현식과 파라미터를 사용하여 필터링된 Topic을 가져오거나 새로 생성합니다.
        /// </summary>
        public IFilteredTopic WithFilter(string topicName, string expression, params string[] parameters)
        {
            // An empty topicName gives the key name "filtered_" plus this topic's Name, e.g.
            // "filtered_Track". A later call with the same name returns the cached topic and
            // ignores its expression and parameters. The instance itself receives the topicName as
            // passed, even when empty.
            return _contentFilteredTopics.GetOrAdd(
                TopicKey.Create(Key.TopicType, string.IsNullOrEmpty(topicName) ? "filtered_" + Name : topicName, ""),
                key =>
                {
                    if (_contentFilteredTopics.TryGetValue(key, out var value))
                        return value;

                    try
                    {
                        return new ContentFilteredTopicInstance<T>(
                            _provider!,
                            this,
                            new Filter(expression, parameters),
                            topicName);
                    }
                    catch (Exception ex)
                    {
                        // Construction failures are rethrown with the key in the message, and
                        // nothing is added to the cache.
                        throw new InvalidOperationException(
                            $"Failed to create ContentFilteredTopic with key {key}: {ex.Message}", ex);
                    }
                });
        }

        /// <summary>
        /// 지정된 QoS 정책으로 Topic의 QoS를 설정합니다.
        /// </summary>
        public override bool SetQos(TopicQos qos)
        {
            // A null QoS or an uninitialized entity throws; only a failure inside the assignment
            // returns false.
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
        /// QoS 프로필의 이름을 사용하여 Topic의 QoS를 설정합니다.
        /// </summary>
        public override bool SetQos(string profile)
        {
            if (string.IsNullOrEmpty(profile))
                throw new ArgumentException("Profile cannot be null or empty", nameof(profile));
            if (Entity == null) throw new InvalidOperationException("Entity is not initialized");

            try
            {
                // The profile is resolved against this topic's Name; a null result throws inside
                // the try, so it is logged and returns false.
                var topicQos = QosResolver.GetTopicQos(Name, profile)
                    ?? throw new InvalidOperationException($"Failed to get QoS for profile: {profile}");

                Entity.Qos = topicQos;
                return true;
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Failed to set QoS from profile {profile}: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Topic의 데이터 타입을 반환합니다.
        /// </summary>
        public Type GetDataType() => Key.TopicType;
    }
}
