/*
 * Immutable configuration records for a participant, subscriber and publisher, each created with a
 * default QoS and a resolver that maps a profile name to a QoS. WithQos returns the same record
 * for an empty profile and otherwise a copy whose Qos comes from the resolver; the original is
 * left unchanged. When the resolver returns null, InvalidOperationException is thrown.
 */
using Rti.Dds.Domain;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;

namespace ElviLor.Enc.Net.Transport.Channels.internals
{
    /// <summary>
    /// The self-referencing constraint lets WithQos return the derived record type without a cast
    /// at the call site.
    /// </summary>
    internal abstract record BaseConfiguration<TInstance, TQos> : IDdsConfiguration<TInstance>
        where TInstance : BaseConfiguration<TInstance, TQos>
    {
        public abstract TQos Qos { get; init; }
        protected abstract Func<string, TQos> QosResolver { get; init; }

        protected TQos GetQos(string profile)
        {
            var qos = QosResolver(profile);
            if (qos is null)
                throw new InvalidOperationException("프로필에 대한 QoS를 가져오지 못했습니다: " + profile);
            return qos;
        }

        public virtual TInstance WithQos(string profile)
        {
            // A null or empty profile keeps the current QoS.
            if (string.IsNullOrEmpty(profile)) return (TInstance)this;
            var newQos = GetQos(profile);
            // The with expression copies every member, including DomainId and the names, and
            // replaces only Qos.
            return (TInstance)this with { Qos = newQos };
        }
    }

    internal record ParticipantConfiguration : BaseConfiguration<ParticipantConfiguration, DomainParticipantQos>
    {
        public readonly int DomainId;
        public readonly string ParticipantName;

        public override DomainParticipantQos Qos { get; init; }

        protected override Func<string, DomainParticipantQos> QosResolver { get; init; }

        /// <summary>
        /// The defaults -1 and "" are stored as given, with no substitute name as the other two
        /// records use.
        /// </summary>
        public ParticipantConfiguration(int domainId = -1, string participantName = "")
        {
            DomainId = domainId;
            ParticipantName = participantName;
            QosResolver = Net.QosResolver.GetDomainParticipantQos;
            Qos = Net.QosResolver.GetDomainParticipantQos();
        }
    }

    internal record SubscriberConfiguration : BaseConfiguration<SubscriberConfiguration, SubscriberQos>
    {
        public readonly string SubscriberName;

        public override SubscriberQos Qos { get; init; }

        protected override Func<string, SubscriberQos> QosResolver { get; init; }

        public SubscriberConfiguration(string subscriberName = "")
        {
            // An empty name becomes "DefaultSubscriber", and the same value is written into the
            // QoS name.
            SubscriberName = String.IsNullOrEmpty(subscriberName) ? "DefaultSubscriber" : subscriberName;
            QosResolver = Net.QosResolver.GetSubscriberQos;
            Qos = Net.QosResolver.CreateDefaultSubscriberQos().WithSubscriberName(builder => builder.Name = SubscriberName);
        }
    }

    internal record PublisherConfiguration : BaseConfiguration<PublisherConfiguration, PublisherQos>
    {
        public readonly string PublisherName;

        public override PublisherQos Qos { get; init; }

        protected override Func<string, PublisherQos> QosResolver { get; init; }

        public PublisherConfiguration(string publisherName = "")
        {
            // An empty name becomes "DefaultPublisher", which the default QoS then carries as its
            // name.
            PublisherName = String.IsNullOrEmpty(publisherName) ? "DefaultPublisher" : publisherName;
            QosResolver = Net.QosResolver.GetPublisherQos;
            Qos = Net.QosResolver.CreateDefaultPublisherQos().WithPublisherName(builder => builder.Name = PublisherName);
        }

    }
}
