/*
 * Internal provider around one domain participant. It keeps ConcurrentDictionary caches of topics
 * by TopicKey and of publishers and subscribers by name. The lookup methods return nullable
 * results. GetOrCreateTopic returns a TopicInstance<T> built from a TopicConfiguration.
 */
using System;
using System.Collections.Concurrent;

using ElviLor.Enc.Net.Transport.Channels.internals;

using Rti.Dds.Publication;
using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

internal interface IDomainParticipantProvider :IDdsProvider
{
    DomainParticipantInstance Participant { get; }

    int DomainId { get; }

    ConcurrentDictionary<TopicKey, IDdsInstance> Topics { get; }

    ConcurrentDictionary<string, PublisherInstance> Publishers { get; }

    ConcurrentDictionary<string, SubscriberInstance> Subscribers { get; }

    Topic<T>? LookupTopic<T>(string topicName);

    Publisher? LookupPublisher(string publisherName);

    Subscriber? LookupSubscriber(string subscriberName);

    TopicInstance<T> GetOrCreateTopic<T>(TopicConfiguration config) where T : IEquatable<T>;
}
