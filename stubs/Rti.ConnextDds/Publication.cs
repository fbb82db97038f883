// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

using Rti.Dds.Core;
using Rti.Dds.Core.Policy;
using Rti.Dds.Core.Status;
using Rti.Dds.Domain;
using Rti.Dds.Topics;

namespace Rti.Dds.Publication {
    public delegate void LivelinessLostEventHandler(AnyDataWriter writer, LivelinessLostStatus status);
    public delegate void ApplicationAcknowledgementReceivedEventHandler(AnyDataWriter writer, AcknowledgmentInfo info);
    public delegate void InstanceReplacedEventHandler(AnyDataWriter writer, InstanceHandle handle);
    public delegate void OfferedDeadlineMissedEventHandler(AnyDataWriter writer, OfferedDeadlineMissedStatus status);
    public delegate void OfferedIncompatibleQosEventHandler(AnyDataWriter writer, OfferedIncompatibleQosStatus status);
    public delegate void PublicationMatchedEventHandler(AnyDataWriter writer, PublicationMatchedStatus status);
    public delegate void ReliableReaderActivityChangedEventHandler(AnyDataWriter writer, ReliableReaderActivityChangedStatus status);
    public delegate void ReliableWriterCacheChangedEventHandler(AnyDataWriter writer, ReliableWriterCacheChangedStatus status);
    public delegate void SampleRemovedEventHandler(AnyDataWriter writer, Cookie cookie);
    public delegate void ServiceRequestAcceptedEventHandler(AnyDataWriter writer, ServiceRequestAcceptedStatus status);

    public sealed class Publisher : Entity {
        internal readonly List<AnyDataWriter> Writers = [];
        private readonly List<Action> _held = [];
        private int _holds;

        internal Publisher(DomainParticipant participant, PublisherQos qos) {
            DomainParticipant = participant;
            Qos = qos;
        }

        public PublisherQos Qos { get; set; }

        public DomainParticipant DomainParticipant { get; }

        public DataWriter<T> CreateDataWriter<T>(Topic<T> topic, DataWriterQos? qos = null) {
            var writer = Add(Writers, new DataWriter<T>(this, topic, qos ?? new()));
            foreach (var reader in DomainParticipantFactory.Instance.Readers(DomainParticipant.DomainId, topic.Name))
                DomainParticipantFactory.Match(writer, reader);
            return writer;
        }

        public DataWriter<T>? LookupDataWriter<T>(string topicName) {
            lock (Sync)
                return Writers.OfType<DataWriter<T>>().FirstOrDefault(w => w.Topic.Name == topicName);
        }

        /// <summary>Holds this publisher's samples until the returned set is disposed, then delivers them together.</summary>
        public IDisposable BeginCoherentChanges() {
            // Samples are held whatever the Presentation policy says; in Connext, readers get a
            // coherent set together only when coherent access is enabled in the Presentation QoS.
            SuspendPublications();
            return new CoherentSet(this);
        }

        public void SuspendPublications() {
            lock (_held)
                _holds++;
        }

        public void ResumePublications() {
            Action[] due;
            lock (_held) {
                // A resume with no suspend in force is ignored here, while DDS rejects it with a
                // precondition error.
                if (_holds == 0 || --_holds > 0)
                    return;
                due = [.. _held];
                _held.Clear();
            }
            foreach (var deliver in due)
                deliver();
        }

        /// <summary>
        /// While suspended, samples are held here until the last resume; DDS treats suspension as a
        /// hint and may still send them earlier.
        /// </summary>
        internal void Publish(Action deliver) {
            lock (_held) {
                if (_holds > 0) {
                    _held.Add(deliver);
                    return;
                }
            }
            deliver();
        }

        public void DisposeContainedEntities() => DisposeAll(() => Writers);

        public override void Dispose() {
            DisposeContainedEntities();
            Remove(DomainParticipant.Publishers, this);
        }

        private sealed class CoherentSet(Publisher publisher) : IDisposable {
            public void Dispose() => publisher.ResumePublications();
        }
    }

    public abstract class AnyDataWriter : Entity {
        private PublicationMatchedEventHandler? _publicationMatched;
        private bool _matchPending;

        private protected AnyDataWriter(Publisher publisher, string topicName) {
            Publisher = publisher;
            TopicName = topicName;
        }

        internal Publisher Publisher { get; }

        internal string TopicName { get; }

        /// <summary>
        /// This stub never raises these events; Connext raises them when the matching status
        /// changes.
        /// </summary>
        public event LivelinessLostEventHandler? LivelinessLost;
        public event ApplicationAcknowledgementReceivedEventHandler? ApplicationAcknowledgementReceived;
        public event InstanceReplacedEventHandler? InstanceReplaced;
        public event OfferedDeadlineMissedEventHandler? OfferedDeadlineMissed;
        public event OfferedIncompatibleQosEventHandler? OfferedIncompatibleQos;
        public event ReliableReaderActivityChangedEventHandler? ReliableReaderActivityChanged;
        public event ReliableWriterCacheChangedEventHandler? ReliableWriterCacheChanged;
        public event SampleRemovedEventHandler? SampleRemoved;
        public event ServiceRequestAcceptedEventHandler? ServiceRequestAccepted;

        /// <summary>
        /// Raised when a reader of this topic in this domain appears. A match that happened while
        /// no handler was attached is reported to the next handler attached, as discovery would.
        /// </summary>
        public event PublicationMatchedEventHandler? PublicationMatched {
            add {
                bool pending;
                lock (Sync) {
                    _publicationMatched += value;
                    pending = _matchPending;
                    _matchPending = false;
                }
                if (pending)
                    value?.Invoke(this, new());
            }
            remove {
                lock (Sync)
                    _publicationMatched -= value;
            }
        }

        internal void RaisePublicationMatched() {
            PublicationMatchedEventHandler? handler;
            lock (Sync) {
                handler = _publicationMatched;
                _matchPending = handler is null;
            }
            handler?.Invoke(this, new());
        }

        /// <summary>Delivery is synchronous, so there is nothing left to flush.</summary>
        public void Flush() { }

        public abstract void WriteUntyped(object sample);

        public override void Dispose() => Remove(Publisher.Writers, this);
    }

    public sealed class DataWriter<T> : AnyDataWriter {
        internal DataWriter(Publisher publisher, Topic<T> topic, DataWriterQos qos) : base(publisher, topic.Name) {
            Topic = topic;
            Qos = qos;
        }

        public Topic<T> Topic { get; }

        public DataWriterQos Qos { get; set; }

        /// <summary>Hands the sample to every reader of this topic name in this domain.</summary>
        public void Write(T sample) => Publisher.Publish(() => {
            foreach (var reader in DomainParticipantFactory.Instance.Readers(Publisher.DomainParticipant.DomainId, TopicName))
                reader.Receive(sample!);
        });

        public override void WriteUntyped(object sample) => Write((T)sample);

        /// <summary>Delivery is synchronous, so nothing is ever pending.</summary>
        public void WaitForAsynchronousPublishing(TimeSpan timeout) { }
    }

    public sealed record PublisherQos {
        public static PublisherQos Default { get; } = new();

        public EntityFactory EntityFactory { get; init; } = EntityFactory.AutoEnable;

        public EntityName PublisherName { get; init; } = new();

        public Presentation Presentation { get; init; } = new();

        public PublisherQos WithEntityFactory(EntityFactory policy) => this with { EntityFactory = policy };

        public PublisherQos WithPublisherName(Action<EntityName> build) {
            var policy = PublisherName with { };
            build(policy);
            return this with { PublisherName = policy };
        }

        public PublisherQos WithPresentation(Action<Presentation> build) {
            var policy = Presentation with { };
            build(policy);
            return this with { Presentation = policy };
        }
    }

    public sealed record DataWriterQos;
    public sealed class WriteParams { }
    public sealed class AcknowledgmentInfo { }
}
