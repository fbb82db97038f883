// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

using System.Globalization;
using System.Text.RegularExpressions;
using Omg.Dds.Subscription;
using Rti.Dds.Core;
using Rti.Dds.Core.Policy;
using Rti.Dds.Core.Status;
using Rti.Dds.Domain;
using Rti.Dds.Topics;

namespace Rti.Dds.Subscription {
    /// <summary>
    /// Imitates the Connext subscribing side in process: creating a reader matches it at once with
    /// the factory's writers of the same domain and related topic, each reader keeps the samples it
    /// accepts in a list until a Take removes them, and content filters and query conditions are
    /// checked by a small scanner that re-splits the expression into tokens on each use.
    /// </summary>
    public delegate void DataAvailableEventHandler(AnyDataReader reader);
    public delegate void SubscriptionMatchedEventHandler(AnyDataReader reader, SubscriptionMatchedStatus status);
    public delegate void RequestedDeadlineMissedEventHandler(AnyDataReader reader, RequestedDeadlineMissedStatus status);
    public delegate void RequestedIncompatibleQosEventHandler(AnyDataReader reader, RequestedIncompatibleQosStatus status);
    public delegate void SampleLostEventHandler(AnyDataReader reader, SampleLostStatus status);
    public delegate void SampleRejectedEventHandler(AnyDataReader reader, SampleRejectedStatus status);

    public sealed class Subscriber : Entity {
        internal readonly List<AnyDataReader> Readers = [];

        internal Subscriber(DomainParticipant participant, SubscriberQos qos) {
            DomainParticipant = participant;
            Qos = qos;
        }

        public SubscriberQos Qos { get; set; }

        public DomainParticipant DomainParticipant { get; }

        /// <summary>A reader of a topic or of a content-filtered topic.</summary>
        public DataReader<T> CreateDataReader<T>(ITopicDescription topic, DataReaderQos? qos = null) {
            var reader = Add(Readers, new DataReader<T>(this, topic, qos ?? new()));
            foreach (var writer in DomainParticipantFactory.Instance.Writers(DomainParticipant.DomainId, reader.RelatedTopicName))
                DomainParticipantFactory.Match(writer, reader);
            return reader;
        }

        /// <summary>A reader of the topic's own sample type.</summary>
        public AnyDataReader CreateDataReader(ITopicDescription topic)
            => (AnyDataReader)GetType().GetMethod(nameof(CreateDataReader), 1, [typeof(ITopicDescription), typeof(DataReaderQos)])!
                .MakeGenericMethod(topic.GetType().GetGenericArguments()[0]).Invoke(this, [topic, null])!;

        public DataReader<T>? LookupDataReader<T>(string topicName) {
            lock (Sync)
                return Readers.OfType<DataReader<T>>().FirstOrDefault(r => r.TopicDescription.Name == topicName);
        }

        public void DisposeContainedEntities() => DisposeAll(() => Readers);

        public override void Dispose() {
            DisposeContainedEntities();
            Remove(DomainParticipant.Subscribers, this);
        }
    }

    public abstract class AnyDataReader : Entity {
        private SubscriptionMatchedEventHandler? _subscriptionMatched;
        private bool _matchPending;

        private protected AnyDataReader(Subscriber subscriber, ITopicDescription topic) {
            Subscriber = subscriber;
            TopicDescription = topic;
        }

        internal Subscriber Subscriber { get; }

        public ITopicDescription TopicDescription { get; }

        internal string RelatedTopicName
            => TopicDescription is AnyContentFilteredTopic filtered ? filtered.RelatedTopic.Name : TopicDescription.Name;

        /// <summary>Raised, on the writer's thread, each time a sample is added to this reader.</summary>
        public event DataAvailableEventHandler? DataAvailable;
        public event RequestedDeadlineMissedEventHandler? RequestedDeadlineMissed;
        public event RequestedIncompatibleQosEventHandler? RequestedIncompatibleQos;
        public event SampleLostEventHandler? SampleLost;
        public event SampleRejectedEventHandler? SampleRejected;

        /// <summary>
        /// Raised when a writer of this topic in this domain appears. A match that happened while
        /// no handler was attached is reported to the next handler attached, as discovery would.
        /// </summary>
        public event SubscriptionMatchedEventHandler? SubscriptionMatched {
            add {
                bool pending;
                lock (Sync) {
                    _subscriptionMatched += value;
                    pending = _matchPending;
                    _matchPending = false;
                }
                if (pending)
                    value?.Invoke(this, new());
            }
            remove {
                lock (Sync)
                    _subscriptionMatched -= value;
            }
        }

        internal void RaiseSubscriptionMatched() {
            SubscriptionMatchedEventHandler? handler;
            lock (Sync) {
                handler = _subscriptionMatched;
                _matchPending = handler is null;
            }
            handler?.Invoke(this, new());
        }

        /// <summary>
        /// The state argument is ignored and the condition tests only the filter, whereas a public
        /// QueryCondition also limits samples by their sample, view and instance state.
        /// </summary>
        public QueryCondition CreateQueryCondition(Filter filter, DataState state)
            => new(filter.Validate(GetType().GetGenericArguments()[0]));

        internal abstract void Receive(object sample);

        private protected void OnDataAvailable() => DataAvailable?.Invoke(this);

        public override void Dispose() => Remove(Subscriber.Readers, this);
    }

    /// <summary>Holds every sample it receives until a Take hands it out.</summary>
    public sealed class DataReader<T> : AnyDataReader {
        /// <summary>
        /// No History QoS applies here: every accepted sample stays until taken, whereas a public
        /// reader defaults to keep-last with depth one and keeps only the newest sample of each
        /// instance.
        /// </summary>
        private readonly List<T> _samples = [];

        internal DataReader(Subscriber subscriber, ITopicDescription topic, DataReaderQos qos) : base(subscriber, topic) {
            Qos = qos;
        }

        public DataReaderQos Qos { get; set; }

        public Selector<T> Select() => new(this, null);

        internal override void Receive(object sample) {
            if (sample is not T typed || TopicDescription is AnyContentFilteredTopic filtered && !filtered.Filter.Matches(sample))
                return;
            lock (_samples)
                _samples.Add(typed);
            OnDataAvailable();
        }

        internal List<T> Take(QueryCondition? condition) {
            Predicate<T> selected = s => condition is null || condition.Filter.Matches(s!);
            lock (_samples) {
                var taken = _samples.FindAll(selected);
                _samples.RemoveAll(selected);
                return taken;
            }
        }
    }

    public sealed class Selector<T> {
        private readonly DataReader<T> _reader;
        private readonly QueryCondition? _condition;

        internal Selector(DataReader<T> reader, QueryCondition? condition) {
            _reader = reader;
            _condition = condition;
        }

        public Selector<T> WithCondition(QueryCondition condition) => new(_reader, condition);

        /// <summary>Removes the selected samples from the reader and hands them out.</summary>
        public LoanedSamples<T> Take() => new(_reader.Take(_condition));
    }

    public sealed class LoanedSamples<T> : IDisposable {
        private readonly List<T> _samples;

        internal LoanedSamples(List<T> samples) => _samples = samples;

        public IEnumerable<T> ValidData() => _samples;

        /// <summary>The samples are the writer's objects; there is no loan to return.</summary>
        public void Dispose() { }
    }

    public sealed class QueryCondition {
        internal QueryCondition(Filter filter) => Filter = filter;

        internal Filter Filter { get; }
    }

    /// <summary>
    /// A filter expression of comparisons "member op value" (op: = &lt;&gt; &lt; &gt; &lt;= &gt;=)
    /// joined by AND and OR (AND binds first). A value is a literal, 'quoted' or not, or %n for the
    /// n-th parameter; a member is a public property or field of the sample, named as written.
    /// </summary>
    public sealed partial class Filter {
        public Filter(string expression, IEnumerable<string>? parameters = null) {
            Expression = expression;
            Parameters = parameters?.ToArray() ?? [];
        }

        internal string Expression { get; }

        internal string[] Parameters { get; }

        /// <summary>
        /// Parentheses, NOT, BETWEEN and LIKE are not recognised, so Validate rejects expressions
        /// that use them, although the DDS SQL filter grammar accepts them.
        /// </summary>
        [GeneratedRegex(@"'[^']*'|<>|<=|>=|[=<>]|[^\s=<>']+")]
        private static partial Regex Token();

        private List<string> Tokens() => Token().Matches(Expression).Select(m => m.Value).ToList();

        /// <summary>
        /// Throws unless the expression is comparisons of members of the sample type, with operators
        /// evaluated here, joined by AND or OR, and each %n is below the parameter count.
        /// </summary>
        internal Filter Validate(Type sampleType) {
            var tokens = Tokens();
            string[] operators = ["=", "<>", "<", ">", "<=", ">="];
            for (int i = 0; i < tokens.Count; i++) {
                var token = tokens[i];
                var valid = (i % 4) switch {
                    0 => sampleType.GetProperty(token) is not null || sampleType.GetField(token) is not null,
                    1 => operators.Contains(token),
                    2 => token.StartsWith('%')
                        ? int.TryParse(token[1..], NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n < Parameters.Length
                        : !operators.Contains(token),
                    _ => token.Equals("AND", StringComparison.OrdinalIgnoreCase) || token.Equals("OR", StringComparison.OrdinalIgnoreCase),
                };
                if (!valid)
                    throw new ArgumentException($"Invalid filter expression {Expression} at {token}", nameof(Expression));
            }
            if (tokens.Count % 4 != 3 && tokens.Count > 0)
                throw new ArgumentException($"Incomplete filter expression {Expression}", nameof(Expression));
            return this;
        }

        internal bool Matches(object sample) {
            var tokens = Tokens();
            if (tokens.Count == 0)
                return true;
            bool any = false, all = true;
            for (int i = 0; i + 2 < tokens.Count; i += 4) {
                all &= Compare(sample, tokens[i], tokens[i + 1], tokens[i + 2]);
                if (i + 3 >= tokens.Count || tokens[i + 3].Equals("OR", StringComparison.OrdinalIgnoreCase)) {
                    any |= all;
                    all = true;
                }
            }
            return any;
        }

        private bool Compare(object sample, string member, string op, string value) {
            if (value.StartsWith('%'))
                value = Parameters[int.Parse(value[1..], CultureInfo.InvariantCulture)];
            value = value.Trim('\'');
            var type = sample.GetType();
            var actual = type.GetProperty(member) is { } property ? property.GetValue(sample)
                : type.GetField(member) is { } field ? field.GetValue(sample)
                : throw new ArgumentException($"{type.Name} has no public member {member}", nameof(sample));
            int order = actual is IComparable comparable and not string
                ? comparable.CompareTo(actual is Enum ? Enum.Parse(actual.GetType(), value, true)
                    : Convert.ChangeType(value, actual.GetType(), CultureInfo.InvariantCulture))
                : string.CompareOrdinal(actual?.ToString(), value);
            return op switch {
                "=" => order == 0,
                "<>" => order != 0,
                "<" => order < 0,
                ">" => order > 0,
                "<=" => order <= 0,
                ">=" => order >= 0,
                _ => throw new ArgumentException($"Unknown operator {op} in {Expression}", nameof(sample)),
            };
        }
    }

    public sealed record SubscriberQos {
        public static SubscriberQos Default { get; } = new();

        public EntityFactory EntityFactory { get; init; } = EntityFactory.AutoEnable;

        public EntityName SubscriberName { get; init; } = new();

        public Presentation Presentation { get; init; } = new();

        public SubscriberQos WithEntityFactory(EntityFactory policy) => this with { EntityFactory = policy };

        public SubscriberQos WithSubscriberName(Action<EntityName> build) {
            var policy = SubscriberName with { };
            build(policy);
            return this with { SubscriberName = policy };
        }

        public SubscriberQos WithPresentation(Action<Presentation> build) {
            var policy = Presentation with { };
            build(policy);
            return this with { Presentation = policy };
        }
    }

    /// <summary>
    /// Empty here, unlike the public DataReaderQos, which carries policies such as Reliability and
    /// History.
    /// </summary>
    public sealed record DataReaderQos;
}
