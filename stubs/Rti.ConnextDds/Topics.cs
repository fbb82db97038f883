// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

using Rti.Dds.Core;
using Rti.Dds.Domain;
using Rti.Dds.Subscription;

namespace Rti.Dds.Topics {
    /// <summary>
    /// Imitates Connext topics in process: both topic kinds remove themselves from their
    /// participant's Topics on Dispose, and a content-filtered topic validates its filter against
    /// the sample type when built.
    /// </summary>
    public interface ITopicDescription {
        string Name { get; }

        string TypeName { get; }
    }

    public sealed class Topic<T> : Entity, ITopicDescription {
        internal Topic(DomainParticipant participant, string name, string typeName, TopicQos qos) {
            DomainParticipant = participant;
            Name = name;
            TypeName = typeName;
            Qos = qos;
        }

        public string Name { get; }

        public string TypeName { get; }

        public TopicQos Qos { get; set; }

        public DomainParticipant DomainParticipant { get; }

        public override void Dispose() => Remove(DomainParticipant.Topics, this);
    }

    /// <summary>A topic whose readers get only the samples of the related topic the filter matches.</summary>
    public abstract class AnyContentFilteredTopic : IDisposable {
        private protected AnyContentFilteredTopic(DomainParticipant participant, string name, ITopicDescription relatedTopic, Filter filter) {
            DomainParticipant = participant;
            Name = name;
            RelatedTopic = relatedTopic;
            Filter = filter;
        }

        public string Name { get; }

        public string TypeName => RelatedTopic.TypeName;

        public DomainParticipant DomainParticipant { get; }

        public Filter Filter { get; set; }

        public string[] FilterParameters {
            get => Filter.Parameters;
            set => Filter = new Filter(Filter.Expression, value);
        }

        internal ITopicDescription RelatedTopic { get; }

        public void Dispose() => Entity.Remove(DomainParticipant.Topics, (ITopicDescription)this);
    }

    public sealed class ContentFilteredTopic<T> : AnyContentFilteredTopic, ITopicDescription {
        internal ContentFilteredTopic(DomainParticipant participant, string name, Topic<T> relatedTopic, Filter filter)
            : base(participant, name, relatedTopic, filter.Validate(typeof(T))) { }
    }

    public sealed record TopicQos;
}
