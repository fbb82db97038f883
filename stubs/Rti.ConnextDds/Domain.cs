// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

using Rti.Dds.Core;
using Rti.Dds.Core.Policy;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace Rti.Dds.Domain {
    /// <summary>
    /// The one factory of the process. Its participant list is the wire: a writer delivers to the
    /// readers of every participant in its domain.
    /// </summary>
    public sealed class DomainParticipantFactory {
        public static DomainParticipantFactory Instance { get; } = new();

        internal readonly List<DomainParticipant> Participants = [];

        private DomainParticipantFactory() { }

        public DomainParticipant CreateParticipant(int domainId, DomainParticipantQos qos)
            => Entity.Add(Participants, new DomainParticipant(domainId, qos));

        public DomainParticipant? LookupParticipant(int domainId) {
            lock (Entity.Sync)
                return Participants.Find(p => p.DomainId == domainId);
        }

        public DomainParticipant? LookupParticipant(string participantName) {
            lock (Entity.Sync)
                return Participants.Find(p => p.Qos.ParticipantName.Name == participantName);
        }

        /// <summary>Readers in the domain whose topic, or whose filtered topic's related topic, has this name.</summary>
        internal List<AnyDataReader> Readers(int domainId, string topicName) {
            lock (Entity.Sync)
                return [.. Participants.Where(p => p.DomainId == domainId).SelectMany(p => p.Subscribers)
                    .SelectMany(s => s.Readers).Where(r => r.RelatedTopicName == topicName)];
        }

        internal List<AnyDataWriter> Writers(int domainId, string topicName) {
            lock (Entity.Sync)
                return [.. Participants.Where(p => p.DomainId == domainId).SelectMany(p => p.Publishers)
                    .SelectMany(pub => pub.Writers).Where(w => w.TopicName == topicName)];
        }

        /// <summary>
        /// Matching needs only the same domain and topic name: type names and QoS compatibility are
        /// not checked, while Connext matches only compatible QoS and types.
        /// </summary>
        internal static void Match(AnyDataWriter writer, AnyDataReader reader) {
            writer.RaisePublicationMatched();
            reader.RaiseSubscriptionMatched();
        }
    }

    public sealed class DomainParticipant : Entity {
        internal readonly List<Publisher> Publishers = [];
        internal readonly List<Subscriber> Subscribers = [];
        internal readonly List<ITopicDescription> Topics = [];

        internal DomainParticipant(int domainId, DomainParticipantQos qos) {
            DomainId = domainId;
            Qos = qos;
        }

        public int DomainId { get; }

        public DomainParticipantQos Qos { get; set; }

        public Publisher CreatePublisher(PublisherQos qos) => Add(Publishers, new Publisher(this, qos));

        public Subscriber CreateSubscriber(SubscriberQos qos) => Add(Subscribers, new Subscriber(this, qos));

        /// <summary>
        /// A topic whose name the participant already uses is added beside the first without a
        /// check, whereas Connext refuses to create it.
        /// </summary>
        public Topic<T> CreateTopic<T>(string topicName, string typeName, TopicQos qos)
            => Add(Topics, new Topic<T>(this, topicName, typeName, qos));

        public ContentFilteredTopic<T> CreateContentFilteredTopic<T>(string topicName, Topic<T> relatedTopic, Filter filter)
            => Add(Topics, new ContentFilteredTopic<T>(this, topicName, relatedTopic, filter));

        public ITopicDescription? LookupTopicDescription(string topicName) {
            lock (Sync)
                return Topics.Find(t => t.Name == topicName);
        }

        public Publisher? LookupPublisher(string publisherName) {
            lock (Sync)
                return Publishers.Find(p => p.Qos.PublisherName.Name == publisherName);
        }

        public Subscriber? LookupSubscriber(string subscriberName) {
            lock (Sync)
                return Subscribers.Find(s => s.Qos.SubscriberName.Name == subscriberName);
        }

        public void DisposeContainedEntities()
            => DisposeAll(() => [.. Subscribers, .. Publishers, .. Topics.Cast<IDisposable>()]);

        public override void Dispose() {
            DisposeContainedEntities();
            Remove(DomainParticipantFactory.Instance.Participants, this);
        }
    }

    public sealed record DomainParticipantQos {
        public EntityName ParticipantName { get; init; } = new();
    }
}
