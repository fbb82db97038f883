/*
 * A provider around one named subscriber, caching data readers by TopicKey in a
 * ConcurrentDictionary. LookupDataReader returns a nullable DataReader<T>. A reader can be created
 * from either a TopicKey or any ITopicDescription, each with a DataReaderQos.
 */
using System;
using System.Collections.Concurrent;

using ElviLor.Enc.Net.Transport.Channels.internals;

using Rti.Dds.Subscription;
using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

public interface ISubscriberProvider : IDdsProvider
{
    SubscriberInstance Subscriber { get; }
    int DomainId { get; }
    string SubscriberName { get; }
    ConcurrentDictionary<TopicKey, IDataReader> DataReaders { get; }
    
    DataReader<T>? LookupDataReader<T>(TopicKey key) where T : IEquatable<T>;
    
    DataReader<T> CreateDataReader<T>(TopicKey key, DataReaderQos qos) where T : IEquatable<T>;
    DataReader<T> CreateDataReader<T>(ITopicDescription topic, DataReaderQos qos) where T : IEquatable<T>;
}
