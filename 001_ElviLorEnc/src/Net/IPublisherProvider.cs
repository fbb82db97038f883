/*
 * Internal provider around one named publisher, caching data writers by TopicKey in a
 * ConcurrentDictionary. LookupDataWriter returns a nullable DataWriter<T>. CreateDataWriter builds
 * a writer for a key from the given DataWriterQos.
 */
using System;
using System.Collections.Concurrent;

using ElviLor.Enc.Net.Transport.Channels.internals;

using Rti.Dds.Publication;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

internal interface IPublisherProvider : IDdsProvider
{
    PublisherInstance Publisher { get; }

    int DomainId { get; }

    string PublisherName { get; }

    ConcurrentDictionary<TopicKey, IDataWriter> DataWriters { get; }

    DataWriter<T>? LookupDataWriter<T>(TopicKey key) where T : IEquatable<T>;

    DataWriter<T> CreateDataWriter<T>(TopicKey key, DataWriterQos qos) where T : IEquatable<T>;
}
