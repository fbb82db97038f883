using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

using Rti.Dds.Core;
using Rti.Dds.Core.Policy;
using Rti.Dds.Domain;
using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

using static ElviLor.Enc.Net.QosResolver;

namespace ElviLor.Enc.Net.Transport.Channels.internals;

/// <summary>
/// Settings record for one topic. It pairs a TopicKey with the TopicQos taken from the provider
/// when the record is built, plus a resolver that looks up a QoS for a named profile.
/// </summary>
internal record TopicConfiguration : BaseConfiguration<TopicConfiguration, TopicQos> ,IEquatable<TopicConfiguration>{

    private readonly TopicKey _key;

    private Func<string, TopicQos> _resolver;

    private TopicQos _qos;

    protected override Type EqualityContract => typeof(TopicConfiguration);

    public TopicKey TopicKey => this._key;

    public override TopicQos Qos { get => this._qos; init => this._qos = value; }

    public string TopicName { get => this.TopicKey.TopicName; }

    public string TypeName { get => this.TopicKey.TypeName; }

    protected override Func<string, TopicQos> QosResolver { get => this._resolver!; init => this._resolver = value!; }

    /// <summary>
    /// A null key throws. Qos is read once from the provider's default here, so a later Initialize
    /// call does not change records that already exist.
    /// </summary>
    public TopicConfiguration(TopicKey key) : base(){

        this._key = key ?? throw new ArgumentNullException(nameof(key));

        // The resolver passes an empty topic name, so a profile lookup never applies per-topic
        // settings, even though this record has a topic name.
        this.QosResolver = (profile) => {

            return GetTopicQos("",profile);
        };
        this.Qos = GetTopicQos();
    }

    public override string ToString() {

        var sb = new StringBuilder();
        sb.Append("TopicConfiguration");
        sb.Append(" { ");
        if (this.PrintMembers(sb)) {

            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// Always returns true, so ToString puts a space before the closing brace.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder) {

        if (base.PrintMembers(builder)) {

            builder.Append(", ");
        }

        builder.Append("TopicKey = ");
        builder.Append(this.TopicKey);
        builder.Append(", TopicName = ");
        builder.Append(this.TopicName);
        builder.Append(", TypeName = ");
        builder.Append(this.TypeName);
        return true;
    }

    /// <summary>
    /// The fields are combined in the same order Equals compares them. Each step multiplies the
    /// running hash by -1521134295 and adds the next field's hash.
    /// </summary>
    public override int GetHashCode() => ((((((base.GetHashCode() * -1521134295) + EqualityComparer<TopicKey>.Default.GetHashCode(this._key)) * -1521134295) + EqualityComparer<TopicQos>.Default.GetHashCode(this._qos)) * -1521134295) + EqualityComparer<Func<string,TopicQos>>.Default.GetHashCode(this._resolver));

    /// <summary>
    /// The &amp;&amp; operators bind tighter than ||, so after the reference check all four
    /// comparisons must hold. The resolver is compared as a delegate, so two records with equal
    /// keys and QoS can still differ.
    /// </summary>
    public virtual bool Equals(TopicConfiguration? other) => (object.ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<TopicKey>.Default.Equals(this._key, other!._key)) && EqualityComparer<TopicQos>.Default.Equals(this._qos, other!._qos) && EqualityComparer<Func<string,TopicQos>>.Default.Equals(this._resolver, other!._resolver));

    /// <summary>
    /// Used by 'with' expressions. Key, QoS and resolver references are carried over unchanged.
    /// </summary>
    protected TopicConfiguration(TopicConfiguration original) : base(original) {

        this._key = original._key;

        this._qos = original._qos;

        this._resolver = original._resolver;
    }
}

/// <summary>
/// Writer counterpart of TopicConfiguration, with the same construction, equality and copy rules
/// for DataWriterQos.
/// </summary>
internal record DataWriterConfiguration : BaseConfiguration<DataWriterConfiguration, DataWriterQos> ,IEquatable<DataWriterConfiguration>{

    private readonly TopicKey _key;

    private Func<string, DataWriterQos> _resolver;

    private DataWriterQos _qos;

    protected override Type EqualityContract =>
        typeof(DataWriterConfiguration);

    public TopicKey TopicKey =>
        this._key;

    public override DataWriterQos Qos {
        get =>
            this._qos;
        init => this._qos = value;
    }

    public string TopicName => this.TopicKey.TopicName;

    public string TypeName => this.TopicKey.TypeName;

    protected override Func<string, DataWriterQos> QosResolver {
        get => this._resolver!;
        init =>
            this._resolver = value!;
    }

    /// <summary>
    /// A null key throws. Qos is taken from the provider's default at this moment.
    /// </summary>
    public DataWriterConfiguration(TopicKey key) : base() {

        this._key = key ??
                    throw new ArgumentNullException(nameof(key));

        // An empty topic name means profile lookups ignore this record's topic.
        this.QosResolver = (profile) => {

            return Net.QosResolver.GetDataWriterQos("",profile);
        };
        this.Qos = Net.QosResolver.GetDataWriterQos();
    }

    public override string ToString() {

        var sb = new StringBuilder();
        sb.Append("DataWriterConfiguration");
        sb.Append(" { ");
        if (this.PrintMembers(sb)) {

            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder) {

        if (base.PrintMembers(builder)) {

            builder.Append(", ");
        }

        builder.Append("TopicKey = ");
        builder.Append(this.TopicKey);
        builder.Append(", TopicName = ");
        builder.Append(this.TopicName);
        builder.Append(", TypeName = ");
        builder.Append(this.TypeName);
        return true;
    }

    /// <summary>
    /// The field order matches Equals, and the same -1521134295 multiplier is used at each step.
    /// </summary>
    public override int GetHashCode() => ((((((base.GetHashCode() *
        -1521134295) +
        EqualityComparer<TopicKey>.Default.GetHashCode(this._key)) * -1521134295) +
        EqualityComparer<DataWriterQos>.Default.GetHashCode(this._qos)) *
        -1521134295) +
        EqualityComparer<Func<string, DataWriterQos>>.Default.GetHashCode(
            this._resolver));

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, all four comparisons must hold unless both sides
    /// are the same reference. Resolvers are compared as delegates.
    /// </summary>
    public virtual bool Equals(DataWriterConfiguration? other) =>
        (object.ReferenceEquals(this, other) ||
        (base.Equals(other) &&
        EqualityComparer<TopicKey>.Default.Equals(this._key, other!._key)) &&
        EqualityComparer<DataWriterQos>.Default.Equals(this._qos, other!._qos) &&
        EqualityComparer<Func<string, DataWriterQos>>.Default.Equals(
            this._resolver, other!._resolver));

    protected DataWriterConfiguration(DataWriterConfiguration original) :
        base(original) {

        this._key = original._key;

        this._qos = original._qos;

        this._resolver = original._resolver;
    }
}

/// <summary>
/// Reader counterpart of TopicConfiguration, with the same construction, equality and copy rules
/// for DataReaderQos.
/// </summary>
internal record DataReaderConfiguration : BaseConfiguration<DataReaderConfiguration, DataReaderQos> ,IEquatable<DataReaderConfiguration>{

    private readonly TopicKey _key;

    private Func<string, DataReaderQos> _resolver;

    private DataReaderQos _qos;

    protected override Type EqualityContract => typeof(DataReaderConfiguration);

    public TopicKey TopicKey => this._key;

    public override DataReaderQos Qos { get => this._qos; init => this._qos = value; }

    public string TopicName { get => this.TopicKey.TopicName; }

    public string TypeName { get => this.TopicKey.TypeName; }

    protected override Func<string, DataReaderQos> QosResolver { get => this._resolver!; init => this._resolver = value!; }

    /// <summary>
    /// A null key throws. Qos is fixed from the provider's default when the record is built.
    /// </summary>
    public DataReaderConfiguration(TopicKey key) : base(){

        this._key = key ?? throw new ArgumentNullException(nameof(key));

        // An empty topic name means profile lookups ignore this record's topic.
        this.QosResolver = (profile) => {

            return GetDataReaderQos("",profile);
        };
        this.Qos = GetDataReaderQos();
    }

    public override string ToString() {

        var sb = new StringBuilder();
        sb.Append("DataReaderConfiguration");
        sb.Append(" { ");
        if (this.PrintMembers(sb)) {

            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder) {

        if (base.PrintMembers(builder)) {

            builder.Append(", ");
        }

        builder.Append("TopicKey = ");
        builder.Append(this.TopicKey);
        builder.Append(", TopicName = ");
        builder.Append(this.TopicName);
        builder.Append(", TypeName = ");
        builder.Append(this.TypeName);
        return true;
    }

    public override int GetHashCode() => ((((((base.GetHashCode() * -1521134295) + EqualityComparer<TopicKey>.Default.GetHashCode(this._key)) * -1521134295) + EqualityComparer<DataReaderQos>.Default.GetHashCode(this._qos)) * -1521134295) + EqualityComparer<Func<string,DataReaderQos>>.Default.GetHashCode(this._resolver));

    /// <summary>
    /// After the reference check, all four comparisons must hold. Resolvers are compared as
    /// delegates.
    /// </summary>
    public virtual bool Equals(DataReaderConfiguration? other) => (object.ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<TopicKey>.Default.Equals(this._key, other!._key)) && EqualityComparer<DataReaderQos>.Default.Equals(this._qos, other!._qos) && EqualityComparer<Func<string,DataReaderQos>>.Default.Equals(this._resolver, other!._resolver));

    protected DataReaderConfiguration(DataReaderConfiguration original) : base(original) {

        this._key = original._key;

        this._qos = original._qos;

        this._resolver = original._resolver;
    }
}

/// <summary>
/// Static front for one shared Rti.Dds.Core.QosProvider. An empty or null profile always falls back
/// to the provider's default QoS.
/// </summary>
public static class QosProvider{

    public const string DefaultPublisherName = "DefaultPublisher";

    public const string DefaultSubscriberName = "DefaultSubscriber";

#region Public Methods
    /// <summary>
    /// Gets the full profile name from library and profile names.
    /// </summary>
    /// <param name="libraryName">Profile library name.</param>
    /// <param name="profileName">Profile name.</param>
    /// <returns>Full profile name.</returns>
    private static string GetProfile(string libraryName, string profileName) {

        // Both parts are required. If either is missing, the result is "" and callers treat it as
        // "use the default". For example, ("Lib", "P") gives "Lib::P", while ("", "P") gives "".
        if (string.IsNullOrEmpty(libraryName) || string.IsNullOrEmpty(profileName)) {

            return "";
        }

        return $"{libraryName}::{profileName}";
    }

    /// <summary>
    /// Initializes the QoS provider with the specified URI, library name,
    /// and profile name.
    /// </summary>
    /// <param name="qosUri">The URI of the QoS configuration file.</param>
    /// <param name="libraryName">The name of the library.</param>
    /// <param name="profileName">The name of the profile.</param>
    public static void Initialize(string qosUri = "",  string libraryName = "", string profileName = ""){

        // Without a file, the built-in default provider is used and any library or profile
        // arguments are ignored.
        if (string.IsNullOrEmpty(qosUri)) {

            Provider = Rti.Dds.Core.QosProvider.Default;
            return;
        }

        var profile = GetProfile(libraryName, profileName);

        // Replaces the shared provider for every later getter call. Records built earlier keep the
        // QoS they already read.
        Provider = new Rti.Dds.Core.QosProvider(qosUri, profile);
    }

    /// <summary>
    /// Reloads all loaded profiles.
    /// </summary>
    public static void ReloadProfiles() {

        Provider.ReloadProfiles();
    }

    /// <summary>
    /// Unloads all loaded profiles.
    /// </summary>
    public static void UnloadProfiles() {

        Provider.UnloadProfiles();
    }

    /// <summary>
    /// Creates a default PublisherQos with custom settings.
    /// </summary>
    /// <returns>A PublisherQos instance with the specified settings.</returns>
    public static PublisherQos CreateDefaultPublisherQos() {

        // Entities are enabled on creation. Presentation is set to per-instance scope with neither
        // coherent nor ordered access.
        return PublisherQos.Default
            .WithEntityFactory(EntityFactory.AutoEnable)
            .WithPublisherName((builder) => {

                builder.Name = QosProvider.DefaultPublisherName;
            })
            .WithPresentation(builder => {

                builder.AccessScope = PresentationAccessScopeKind.Instance;
                builder.CoherentAccess = false;
                builder.OrderedAccess = false;
            });
    }

    /// <summary>
    /// Creates a default SubscriberQos with custom settings.
    /// </summary>
    /// <returns>A SubscriberQos instance with the specified settings.</returns>
    public static SubscriberQos CreateDefaultSubscriberQos() {

        // Uses the same presentation and auto-enable settings as the default publisher, differing
        // only in the name.
        return SubscriberQos.Default
            .WithEntityFactory(EntityFactory.AutoEnable)
            .WithSubscriberName((builder) => {

                builder.Name = QosProvider.DefaultSubscriberName;
            })
            .WithPresentation(builder => {
                
                builder.AccessScope = PresentationAccessScopeKind.Instance;
                builder.CoherentAccess = false;
                builder.OrderedAccess = false;
            });
    }

    /// <summary>
    /// Gets the DomainParticipant QoS settings for a given library name and profile.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the DomainParticipant QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the DomainParticipant.</param>
    /// <returns>DomainParticipantQos instance for the given profile.</returns>
    public static DomainParticipantQos GetDomainParticipantQos(string libraryName, string profileName) {

        // A missing library or profile name collapses to "", which yields the default participant
        // QoS.
        return GetDomainParticipantQos(GetProfile(libraryName,profileName));

    }

    /// <summary>
    /// Gets the DomainParticipant QoS settings for a given DomainParticipant profile.
    /// </summary>
    /// <param name="profile">The profile to associate with the DomainParticipant.
    /// The expected format is:
    /// profile_name or library_name::profile_name
    /// </param>
    /// <returns>DomainParticipantQos instance for the given profile.</returns>
    public static DomainParticipantQos GetDomainParticipantQos(string profile) {

        if (string.IsNullOrEmpty(profile)) {

            return Provider.GetDomainParticipantQos();
        }

        return Provider.GetDomainParticipantQos(profile);
    }

    /// <summary>
    /// Gets the default DomainParticipant QoS settings.
    /// </summary>
    /// <returns>Default DomainParticipantQos instance.</returns>
    public static DomainParticipantQos GetDomainParticipantQos() {

        return Provider.GetDomainParticipantQos();
    }

     /// <summary>
    /// Gets the Topic  QoS settings for a given library name and profile.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the Topic QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the Topic.</param>
    /// <returns>TopicQos instance for the given profile name.</returns>
    public static TopicQos GetTopicQos(string topicName,string libraryName, string profileName) {

        var profile = GetProfile(libraryName,profileName);

        return GetTopicQos(topicName, profile);

    }

    /// <summary>
    /// Gets the Topic  QoS settings for a given profile name.
    /// </summary>
    /// <param name="profile">The profile name to associate with the Topic.
    /// The expected format is:
    /// profile_name or library_name::profile_name
    /// </param>
    /// <returns>TopicQos instance for the given profile name.</returns>
    public static TopicQos GetTopicQos(string topicName, string profile="") {

        // There are four cases, from whether a profile and a topic name are given. The topic name
        // is passed only when non-empty, so that per-topic filters are applied only then.
        if (string.IsNullOrEmpty(profile)) {

            return string.IsNullOrEmpty(topicName)
                ? Provider.GetTopicQos()
                : Provider.GetTopicQosWithTopicName(topicName);
        }

        // The profile comes first and the topic name second in the WithTopicName overload.
        return string.IsNullOrEmpty(topicName)
            ? Provider.GetTopicQos(profile)
            : Provider.GetTopicQosWithTopicName(profile,topicName);
    }

    /// <summary>
    /// Gets the default Topic QoS settings.
    /// </summary>
    /// <returns>Default TopicQos instance.</returns>
    public static TopicQos GetTopicQos() {

        return Provider.GetTopicQos();
    }

    /// <summary>
    /// Gets the publisher QoS settings for a given profile.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the publisher QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the publisher.</param>
    /// <returns>A PublisherQos instance for the given profile.</returns>
    public static PublisherQos GetPublisherQos(string libraryName, string profileName) {

        var profile = GetProfile(libraryName, profileName);

        return GetPublisherQos(profile);
    }

    /// <summary>
    /// Gets the publisher QoS settings for a given profile.
    /// </summary>
    /// <param name="profile">The name of the profile to associate with the publisher.</param>
    /// <returns>A PublisherQos instance for the given profile.</returns>
    public static PublisherQos GetPublisherQos(string profile) {

        // An empty profile selects the provider's default publisher QoS.
        if (string.IsNullOrEmpty(profile)) {

            return Provider.GetPublisherQos();
        }

        return Provider.GetPublisherQos(profile);
    }

    /// <summary>
    /// Gets the subscriber QoS settings for a given library name and profile name.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the subscriber QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the subscriber.</param>
    /// <returns>A SubscriberQos instance for the given profile name.</returns>
    public static SubscriberQos GetSubscriberQos(string libraryName, string profileName) {

        var profile = GetProfile(libraryName, profileName);

        return GetSubscriberQos(profile);
    }

    /// <summary>
    /// Gets the subscriber QoS settings for a given profile.
    /// </summary>
    /// <param name="profile">The profile to associate with the subscriber.</param>
    /// <returns>A SubscriberQos instance for the given profile.</returns>
    public static SubscriberQos GetSubscriberQos(string profile) {

        // An empty profile selects the provider's default subscriber QoS.
        if (string.IsNullOrEmpty(profile)) {

            return Provider.GetSubscriberQos();
        }

        return Provider.GetSubscriberQos(profile);
    }

    /// <summary>
    /// Gets the DataReader QoS settings for a given library name and profile.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the DataReader QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the DataReader.</param>
    /// <returns>DataReaderQos instance for the given profile name.</returns>
    public static DataReaderQos GetDataReaderQos(string topicName, string libraryName, string profileName) {

        var profile = GetProfile(libraryName, profileName);

        return GetDataReaderQos(topicName, profile);

    }

    /// <summary>
    /// Gets the DataReader QoS settings for a given profile.
    /// </summary>
    /// <param name="profile">The profile to associate with the DataReader.</param>
    /// <returns>DataReaderQos instance for the given profile name.</returns>
    public static DataReaderQos GetDataReaderQos(string topicName, string profile = "") {

        // Same four-way choice as GetTopicQos, with the topic name applied only when non-empty.
        if (string.IsNullOrEmpty(profile)) {

            return string.IsNullOrEmpty(topicName)
                ? Provider.GetDataReaderQos()
                : Provider.GetDataReaderQosWithTopicName(topicName);
        }

        return string.IsNullOrEmpty(topicName)
            ? Provider.GetDataReaderQos(profile)
            : Provider.GetDataReaderQosWithTopicName(profile,topicName);
    }

    /// <summary>
    /// Gets the default DataReader QoS settings.
    /// </summary>
    /// <returns>Default DataReaderQos instance.</returns>
    public static DataReaderQos GetDataReaderQos() {

        return Provider.GetDataReaderQos();
    }

    /// <summary>
    /// Gets the DataWriter QoS settings for a given library name and profile.
    /// </summary>
    /// <param name="libraryName">The name of the library containing the DataWriter QoS settings.</param>
    /// <param name="profileName">The name of the profile to associate with the DataWriter.</param>
    /// <returns>DataWriterQos instance for the given profile name.</returns>
    public static DataWriterQos GetDataWriterQos(string topicName, string libraryName, string profileName) {

        var profile = GetProfile(libraryName, profileName);

        return GetDataWriterQos(topicName, profile);

    }

    /// <summary>
    /// Gets the DataWriter QoS settings for a given profile.
    /// </summary>
    /// <param name="profile">The profile to associate with the DataWriter.</param>
    /// <returns>DataWriterQos instance for the given profile name.</returns>
    public static DataWriterQos GetDataWriterQos(string topicName, string profile = "") {

        // Same four-way choice as GetTopicQos, with the topic name applied only when non-empty.
        if (string.IsNullOrEmpty(profile)) {

            return string.IsNullOrEmpty(topicName)
                ? Provider.GetDataWriterQos()
                : Provider.GetDataWriterQosWithTopicName(topicName);
        }

        return string.IsNullOrEmpty(topicName)
            ? Provider.GetDataWriterQos(profile)
            : Provider.GetDataWriterQosWithTopicName(profile,topicName);
    }

    /// <summary>
    /// Gets the default DataWriter QoS settings.
    /// </summary>
    /// <returns>Default DataWriterQos instance.</returns>
    public static DataWriterQos GetDataWriterQos() {

        return Provider.GetDataWriterQos();
    }

#endregion

#region Internal Methods

    /// <summary>
    /// Starts as the library default, so the getters work before Initialize is called.
    /// </summary>
    internal static Rti.Dds.Core.QosProvider Provider { get; set; } = Rti.Dds.Core.QosProvider.Default;

#endregion
}
