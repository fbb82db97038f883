// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

using Rti.Dds.Core.Policy;
using Rti.Dds.Domain;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace Rti.Dds.Core {
    /// <summary>Base of every entity. Entities are enabled when created.</summary>
    public abstract class Entity : IDisposable {
        /// <summary>One lock guards every entity list of the process (the in-process "wire").</summary>
        internal static readonly object Sync = new();

        /// <summary>
        /// Every entity starts enabled here, whatever its parent's EntityFactory policy says; in
        /// Connext, an entity created while autoenable is turned off stays disabled until Enable is
        /// called.
        /// </summary>
        public bool Enabled { get; private set; } = true;

        public void Enable() => Enabled = true;

        public abstract void Dispose();

        internal static TItem Add<TItem, TList>(List<TList> list, TItem item) where TItem : TList {
            lock (Sync)
                list.Add(item);
            return item;
        }

        internal static void Remove<TList>(List<TList> list, TList item) {
            lock (Sync)
                list.Remove(item);
        }

        internal static void DisposeAll(Func<IEnumerable<IDisposable>> entities) {
            IDisposable[] snapshot;
            lock (Sync)
                snapshot = [.. entities()];
            foreach (var entity in snapshot)
                entity.Dispose();
        }
    }

    public sealed class EntityLock { }
    public sealed class InstanceHandle { }
    public sealed class Cookie { }

    /// <summary>
    /// Hands out QoS by profile name. No profile file is read: every profile, with or without a
    /// topic name, resolves to the default QoS, and no library or profile is listed.
    /// </summary>
    public sealed class QosProvider {
        public static QosProvider Default { get; } = new(Profile.Default);

        /// <summary>
        /// Both arguments are ignored and no XML file is read, unlike Connext's QosProvider, which
        /// loads its profiles from the given URI.
        /// </summary>
        public QosProvider(string uri, string profile) { }

        public QosProvider(Profile profile) { }

        public void ReloadProfiles() { }

        public void UnloadProfiles() { }

        public IEnumerable<string> GetQosProfileLibraries() => [];

        public IEnumerable<string> GetQosProfiles(string library = "") => [];

        public DomainParticipantQos GetDomainParticipantQos(string profile = "") => new();

        public TopicQos GetTopicQos(string profile = "") => new();

        public TopicQos GetTopicQosWithTopicName(string topicName) => new();

        public TopicQos GetTopicQosWithTopicName(string profile, string topicName) => new();

        public PublisherQos GetPublisherQos(string profile = "") => PublisherQos.Default;

        public SubscriberQos GetSubscriberQos(string profile = "") => SubscriberQos.Default;

        public DataWriterQos GetDataWriterQos(string profile = "") => new();

        public DataWriterQos GetDataWriterQosWithTopicName(string topicName) => new();

        public DataWriterQos GetDataWriterQosWithTopicName(string profile, string topicName) => new();

        public DataReaderQos GetDataReaderQos(string profile = "") => new();

        public DataReaderQos GetDataReaderQosWithTopicName(string topicName) => new();

        public DataReaderQos GetDataReaderQosWithTopicName(string profile, string topicName) => new();
    }
}

namespace Rti.Dds.Core.Policy {
    public sealed record EntityFactory(bool AutoenableCreatedEntities) {
        public static EntityFactory AutoEnable { get; } = new(true);
    }

    /// <summary>Name policy; its builder is a copy the caller sets.</summary>
    public sealed record EntityName {
        public string? Name { get; set; }
    }

    public enum PresentationAccessScopeKind {
        Instance
    }

    public sealed record Presentation {
        public PresentationAccessScopeKind AccessScope { get; set; }

        public bool CoherentAccess { get; set; }

        public bool OrderedAccess { get; set; }
    }

    /// <summary>Where QoS profiles would be loaded from.</summary>
    public sealed record Profile {
        public static Profile Default { get; } = new();

        public List<string> UrlProfile { get; private init; } = [];

        public bool IgnoreUserProfile { get; set; }

        public Profile With(Action<Profile> build) {
            var copy = this with { UrlProfile = [.. UrlProfile] };
            build(copy);
            return copy;
        }
    }
}

namespace Rti.Dds.Core.Status {
    public sealed class InconsistentTopicStatus { }
    public sealed class LivelinessLostStatus { }
    public sealed class OfferedDeadlineMissedStatus { }
    public sealed class OfferedIncompatibleQosStatus { }
    public sealed class PublicationMatchedStatus { }
    public sealed class ReliableReaderActivityChangedStatus { }
    public sealed class ReliableWriterCacheChangedStatus { }
    public sealed class ServiceRequestAcceptedStatus { }
    public sealed class SubscriptionMatchedStatus { }
    public sealed class RequestedDeadlineMissedStatus { }
    public sealed class RequestedIncompatibleQosStatus { }
    public sealed class SampleLostStatus { }
    public sealed class SampleRejectedStatus { }
}
