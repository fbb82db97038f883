namespace ElviLor.Enc.Net;

/// <summary>
/// Fluent builder for a DDS transport. Build with a participant argument uses that participant
/// instead of creating one.
/// </summary>
public interface IDdsBuilder
{
    /// <summary>
    /// Configures the domain ID for the DdsTransport being built.
    /// </summary>
    /// <param name="domain">The DDS domain ID. Typically non-negative (e.g., 0, 1, 2).</param>
    /// <returns>The builder instance for chaining.</returns>
    IDdsBuilder WithDomain(int domain);

    /// <summary>
    /// Names the QoS profile to apply.
    /// </summary>
    IDdsBuilder WithProfile(string profile);

    IDdsBuilder WithTopics(params DdsTopic[] topics);

    IDdsBuilder WithDataWriters(params DdsWriter[] writers);

    IDdsBuilder WithDataReaders(params DdsReader[] readers);

    IDdsBuilder WithPublishers(params DdsPublisher[] publishers);

    IDdsBuilder WithSubscribers(params DdsSubscriber[] subscribers);

    /// <summary>
    /// Callback run with the participant while the transport is being built.
    /// </summary>
    IDdsBuilder WithInitialize(Action<DomainParticipantInstance> initialize);

    DdsTransport Build();

    DdsTransport Build(DomainParticipantInstance domainParticipant);
}
