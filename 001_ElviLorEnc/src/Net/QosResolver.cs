using Microsoft.Extensions.Logging;

using Omg.Dds.Core;

using Rti.Dds.Core;
using Rti.Dds.Core.Policy;
using Rti.Dds.Domain;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// RTI DDS QoS(Quality of Service) 프로필을 로드하고 조회하는 리졸버 클래스입니다.
    /// 애플리케이션에서 필요한 도메인 참가자, 토픽, 퍼블리셔, 서브스크라이버, 데이터 리더/라이터의
    /// QoS 설정을 가져올 수 있는 중앙 관리 기능을 제공합니다.
    /// </summary>
    public static class QosResolver
    {
        // 로거 초기화
        private static readonly ILogger Logger = DefaultLoggerFactory.CreateLogger(nameof(QosResolver));

        /// <summary>
        /// Each logging helper passes the class name as the source, so every QoS message carries
        /// the same tag.
        /// </summary>
        private static void LogDebug(string message, params (string Name, object Value)[]? properties)
            => Logger.Debug(nameof(QosResolver), message, properties: properties);
        private static void LogInfo(string message, params (string Name, object Value)[]? properties)
            => Logger.Info(nameof(QosResolver), message, properties: properties);
        private static void LogWarn(string message, params (string Name, object Value)[]? properties)
            => Logger.Warn(nameof(QosResolver), message, properties: properties);
        private static void LogError(string message, Exception? ex, params (string Name, object Value)[]? properties)
            => Logger.Error(nameof(QosResolver), message, exception: ex, properties: properties);

        /// <summary>
        /// These names are written into the default publisher and subscriber QoS that the two
        /// factory methods below build.
        /// </summary>
        public const string DefaultPublisherName = "DefaultPublisher";
        public const string DefaultSubscriberName = "DefaultSubscriber";

        /// <summary>현재 로드된 QoS 프로필을 관리하는 Provider</summary>
        internal static QosProvider Provider { get; set; } = QosProvider.Default;
        /// <summary>
        /// An empty profile string means there is no named profile. Every getter treats it as a
        /// signal to fall back to the provider's own default QoS.
        /// </summary>
        public const string DefaultQosProfile = "";
        /// <summary>기본 DomainParticipant QoS 프로필 이름</summary>
        public static string DefaultParticipantQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>기본 Topic QoS 프로필 이름</summary>
        public static string DefaultTopicQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>기본 Subscriber QoS 프로필 이름</summary>
        public static string DefaultSubscriberQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>기본 Publisher QoS 프로필 이름</summary>
        public static string DefaultPublisherQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>기본 DataReader QoS 프로필 이름</summary>
        public static string DefaultDataReaderQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>기본 DataWriter QoS 프로필 이름</summary>
        public static string DefaultDataWriterQosProfile { get; set; } = DefaultQosProfile;

        /// <summary>
        /// Joins the two names into the "library::profile" form the provider accepts. For example,
        /// ("MyLib", "Reliable") gives "MyLib::Reliable". If either part is null or empty, the
        /// result is the empty default, so a half-specified name never reaches the provider.
        /// </summary>
        public static string GetProfile(string libraryName, string profileName)
        {
            if (!string.IsNullOrEmpty(libraryName) && !string.IsNullOrEmpty(profileName))
            {
                return libraryName + "::" + profileName;
            }
            else
            {
                return DefaultQosProfile;
            }
        }

        /// <summary>
        /// QoS 프로바이더를 초기화하고 QoS 프로필 파일을 로드합니다.
        /// </summary>
        /// <param name="qosUri">QoS 프로필 XML 파일 URI. 빈 문자열인 경우 기본 프로바이더를 사용합니다.</param>
        /// <param name="libraryName">기본적으로 사용할 QoS 라이브러리 이름</param>
        /// <param name="profileName">기본적으로 사용할 QoS 프로필 이름</param>
        /// <exception cref="ArgumentException">QoS URI 형식이 올바르지 않은 경우</exception>
        /// <remarks>
        /// 이 메서드는 애플리케이션 시작 시 한 번만 호출해야 하며, 여러 번 호출하면 기존 프로바이더는 교체됩니다.
        /// </remarks>
        public static void Initialize(string qosUri = "", string libraryName = "", string profileName = "")
        {
            // With no URI, the built-in default provider is used and the library and profile
            // arguments are not consulted.
            if (string.IsNullOrEmpty(qosUri))
            {
                // Load the default profiles
                Provider = QosProvider.Default;
            }
            else
            {
                try
                {
                    // If construction throws, this assignment does not happen and the previous
                    // provider stays in place.
                    Provider = new QosProvider(
                        Profile.Default.With(p =>
                        {
                            p.UrlProfile.Add(qosUri); // 지정된 URL에서 추가 프로필 로드
                            p.IgnoreUserProfile = true; // 기존 USER_QOS_PROFILES.xml 사용 방식은 배제
                        })
                    );

                    // The given library and profile become the default of every entity kind.
                    var defaultProfileName = GetProfile(libraryName, profileName);
                    DefaultParticipantQosProfile = DefaultTopicQosProfile = DefaultPublisherQosProfile = DefaultSubscriberQosProfile
                        = DefaultDataWriterQosProfile = DefaultDataReaderQosProfile = defaultProfileName;
                }
                catch (UriFormatException e)
                {
                    // A malformed URI is logged with its value and rethrown as an
                    // ArgumentException naming qosUri.
                    LogError("Invalid Qos Uri format", e, ("Uri", qosUri));
                    throw new ArgumentException("Invalid QoS URI format.", nameof(qosUri));
                }
                catch (DdsException e)
                {
                    // DDS errors during loading are only logged, so the caller continues with the
                    // provider that was active before this call.
                    LogError("DDS Exception", e, ("message", e.Message));
                }
            }
        }

        /// <summary>
        /// 현재 로드된 QoS 프로필을 다시 로드합니다.
        /// </summary>
        /// <remarks>
        /// 이 메서드는 QoS 프로필 파일이 외부에서 수정된 경우 프로필을 다시 로드할 때 유용합니다.
        /// </remarks>
        public static void ReloadProfiles()
        {
            // This acts on whichever provider Initialize assigned last.
            Provider.ReloadProfiles();
        }

        /// <summary>
        /// 현재 로드된 모든 QoS 프로필을 언로드합니다.
        /// </summary>
        public static void UnloadProfiles()
        {
            Provider.UnloadProfiles();
        }

        /// <summary>
        /// 현재 로드된 QoS 프로필 라이브러리 이름 목록을 반환합니다.
        /// </summary>
        /// <returns>QoS 라이브러리 이름 컬렉션</returns>
        public static IEnumerable<string> GetLibraries()
        {
            // The result depends on which provider is current, so calling this before Initialize
            // lists the default provider's libraries.
            return Provider.GetQosProfileLibraries();
        }

        public static IEnumerable<string> GetProfiles(string libraryName)
        {
            return Provider.GetQosProfiles(libraryName);
        }

        /// <summary>
        /// 현재 로드된 모든 QoS 프로필 이름 목록을 반환합니다.
        /// </summary>
        /// <returns>QoS 프로필 이름 컬렉션</returns>
        public static IEnumerable<string> GetProfiles()
        {
            return Provider.GetQosProfiles();
        }

        // 퍼블리셔 기본 QoS 생성 및 반환
        public static PublisherQos CreateDefaultPublisherQos()
        {
            // AutoEnable makes entities created under this publisher enabled as soon as they are
            // created.
            return PublisherQos.Default
                .WithEntityFactory(EntityFactory.AutoEnable)
                .WithPublisherName(builder => builder.Name = DefaultPublisherName)
                .WithPresentation(builder =>
            {
                // With instance scope and coherent and ordered access both off, no change grouping
                // or cross-instance ordering is requested.
                builder.AccessScope = PresentationAccessScopeKind.Instance; // Instance | Topic | Group
                builder.CoherentAccess = false;
                builder.OrderedAccess = false; // 순서 보장 비활성화
            });
        }

        // 서브스크라이버 기본 QoS 생성 및 반환
        public static SubscriberQos CreateDefaultSubscriberQos()
        {
            // This mirrors the publisher defaults so both sides use the same presentation
            // settings.
            return SubscriberQos.Default
                .WithEntityFactory(EntityFactory.AutoEnable)
                .WithSubscriberName(builder => builder.Name = DefaultSubscriberName)
                .WithPresentation(builder =>
            {
                builder.AccessScope = PresentationAccessScopeKind.Instance;
                builder.CoherentAccess = false;
                builder.OrderedAccess = false; // 순서 보장 비활성화
            });
        }

        /// <summary>
        /// 지정된 라이브러리와 프로필의 DomainParticipant QoS를 반환합니다.
        /// </summary>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>DomainParticipant QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static DomainParticipantQos GetDomainParticipantQos(string libraryName, string profileName)
        {
            return GetDomainParticipantQos(GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 프로필의 DomainParticipant QoS를 반환합니다.
        /// </summary>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필 사용)</param>
        /// <returns>DomainParticipant QoS 객체</returns>
        public static DomainParticipantQos GetDomainParticipantQos(string profile)
        {
            // Start from the provider default, so an empty name or a failed lookup still returns a
            // usable QoS.
            DomainParticipantQos qos = Provider.GetDomainParticipantQos();

            try
            {
                // 프로필의 경우는 라이브러리 이름::프로필 이름 형태로 지정된다.
                // RTI의 Provider 가 지정된 포맷을 라이브러리 이름과 프로필 로 분리한다.
                // https://community.rti.com/static/documentation/connext-dds/current/doc/api/connext_dds/api_cpp/organization/group__NDDSProfileModule.html
                var profileName = string.IsNullOrEmpty(profile) ? DefaultParticipantQosProfile : profile;
                // If both the argument and DefaultParticipantQosProfile are empty, the provider
                // default from above is kept.
                if (!string.IsNullOrEmpty(profileName))
                {
                    qos = Provider.GetDomainParticipantQos(profileName);
                }
            }
            catch (DdsException e)
            {
                // A failed lookup here is logged and the default QoS is returned. The other
                // getters let provider exceptions propagate to the caller.
                LogError("Get DomainParticipant Qos Failed", e);
            }

            return qos;
        }

        /// <summary>
        /// QoS 프로바이더에 설정된 기본 DomainParticipant QoS를 반환합니다.
        /// </summary>
        /// <returns>DomainParticipant QoS 객체</returns>
        public static DomainParticipantQos GetDomainParticipantQos()
        {
            return Provider.GetDomainParticipantQos();
        }

        /// <summary>
        /// 지정된 토픽명, 라이브러리, 프로필에 해당하는 Topic QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름</param>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>Topic QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static TopicQos GetTopicQos(string topicName, string libraryName, string profileName)
        {
            return GetTopicQos(topicName, GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 토픽명과 프로필명에 대한 Topic QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름(토픽명 기반 프로필 조회 시 사용)</param>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필을 사용)</param>
        /// <returns>Topic QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static TopicQos GetTopicQos(string topicName, string profile = "")
        {
            // Lookup order: the explicit profile first, then DefaultTopicQosProfile, then the
            // provider default.
            var profileName = string.IsNullOrEmpty(profile) ? DefaultTopicQosProfile : profile;
            // 1. 프로파일로 검색
            if (!string.IsNullOrEmpty(profileName))
            {
                // When a topic name is given, the provider applies the topic-filtered settings
                // inside the chosen profile.
                return string.IsNullOrEmpty(topicName) // Topic 이름만으로 프로파일을 찾는다.
                        ? Provider.GetTopicQos(profileName)
                        : Provider.GetTopicQosWithTopicName(profileName, topicName);
            }
            else { // 2. 토픽 이름으로 검색
                // Without any profile name, the provider's default profile is used, still filtered
                // by topic name when one is given.
                return string.IsNullOrEmpty(topicName) // Topic 이름만으로 프로파일을 찾는다.
                            ? Provider.GetTopicQos()
                            : Provider.GetTopicQosWithTopicName(topicName);
            }
        }

        /// <summary>
        /// 기본 Topic QoS를 반환합니다.
        /// </summary>
        /// <returns>Topic QoS 객체</returns>
        public static TopicQos GetTopicQos()
        {
            return Provider.GetTopicQos();
        }

        /// <summary>
        /// 지정된 라이브러리와 프로필명에 대한 Publisher QoS를 반환합니다.
        /// </summary>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>Publisher QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static PublisherQos GetPublisherQos(string libraryName, string profileName)
        {
            return GetPublisherQos(GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 프로필명에 대한 Publisher QoS를 반환합니다.
        /// </summary>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필을 사용)</param>
        /// <returns>Publisher QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static PublisherQos GetPublisherQos(string profile = "")
        {
            var profileName = string.IsNullOrEmpty(profile) ? DefaultPublisherQosProfile : profile;
            // Same fallback order as topics, but publisher QoS has no topic-filtered variant.
            return string.IsNullOrEmpty(profileName)
                ? Provider.GetPublisherQos()
                : Provider.GetPublisherQos(profileName);
        }

        /// <summary>
        /// 지정된 라이브러리와 프로필명에 대한 Subscriber QoS를 반환합니다.
        /// </summary>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>Subscriber QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static SubscriberQos GetSubscriberQos(string libraryName, string profileName)
        {
            return GetSubscriberQos(GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 프로필명에 대한 Subscriber QoS를 반환합니다.
        /// </summary>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필을 사용)</param>
        /// <returns>Subscriber QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static SubscriberQos GetSubscriberQos(string profile)
        {
            var profileName = string.IsNullOrEmpty(profile) ? DefaultSubscriberQosProfile : profile;
            // Same fallback order, using DefaultSubscriberQosProfile as the middle step.
            return string.IsNullOrEmpty(profileName)
                ? Provider.GetSubscriberQos()
                : Provider.GetSubscriberQos(profileName);
        }

        /// <summary>
        /// 지정된 토픽명, 라이브러리, 프로필에 해당하는 DataReader QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름</param>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>DataReader QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static DataReaderQos GetDataReaderQos(string topicName, string libraryName, string profileName)
        {
            return GetDataReaderQos(topicName, GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 토픽명과 프로필명에 대한 DataReader QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름(토픽명 기반 프로필 조회 시 사용)</param>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필을 사용)</param>
        /// <returns>DataReader QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static DataReaderQos GetDataReaderQos(string topicName, string profile = "")
        {
            // Same fallback order as GetTopicQos, using DefaultDataReaderQosProfile.
            var profileName = string.IsNullOrEmpty(profile) ? DefaultDataReaderQosProfile : profile;
            if (!string.IsNullOrEmpty(profileName))
            {
                return string.IsNullOrEmpty(topicName)
                        ? Provider.GetDataReaderQos(profileName)
                        : Provider.GetDataReaderQosWithTopicName(profileName, topicName);
            }
            else
            {
                return string.IsNullOrEmpty(topicName)
                        ? Provider.GetDataReaderQos()
                        : Provider.GetDataReaderQosWithTopicName(topicName);
            }
        }

        /// <summary>
        /// 기본 DataReader QoS를 반환합니다.
        /// </summary>
        /// <returns>DataReader QoS 객체</returns>
        public static DataReaderQos GetDataReaderQos()
        {
            return Provider.GetDataReaderQos();
        }

        /// <summary>
        /// 지정된 토픽명, 라이브러리, 프로필에 해당하는 DataWriter QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름</param>
        /// <param name="libraryName">QoS 라이브러리 이름</param>
        /// <param name="profileName">QoS 프로필 이름</param>
        /// <returns>DataWriter QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static DataWriterQos GetDataWriterQos(string topicName, string libraryName, string profileName)
        {
            return GetDataWriterQos(topicName, GetProfile(libraryName, profileName));
        }

        /// <summary>
        /// 지정된 토픽명과 프로필명에 대한 DataWriter QoS를 반환합니다.
        /// </summary>
        /// <param name="topicName">토픽 이름(토픽명 기반 프로필 조회 시 사용)</param>
        /// <param name="profile">QoS 프로필 식별자(null 또는 empty인 경우 기본 프로필을 사용)</param>
        /// <returns>DataWriter QoS 객체</returns>
        /// <exception cref="InvalidOperationException">설정된 프로필을 찾을 수 없는 경우</exception>
        public static DataWriterQos GetDataWriterQos(string topicName, string profile = "")
        {
            // Same fallback order as GetTopicQos, using DefaultDataWriterQosProfile.
            var profileName = string.IsNullOrEmpty(profile) ? DefaultDataWriterQosProfile : profile;
            if (!string.IsNullOrEmpty(profileName))
            {
                return string.IsNullOrEmpty(topicName)
                        ? Provider.GetDataWriterQos(profileName)
                        : Provider.GetDataWriterQosWithTopicName(profileName, topicName);
            }
            else
            {
                return string.IsNullOrEmpty(topicName)
                        ? Provider.GetDataWriterQos()
                        : Provider.GetDataWriterQosWithTopicName(topicName);
            }
        }

        /// <summary>
        /// 기본 DataWriter QoS를 반환합니다.
        /// </summary>
        /// <returns>DataWriter QoS 객체</returns>
        public static DataWriterQos GetDataWriterQos()
        {
            return Provider.GetDataWriterQos();
        }
    }
}
