/*
 * A disposable topic bound to a participant, with a name, type name, key, data type and nullable
 * topic description. WithFilter builds a filtered topic from a name, an expression and parameters.
 */
using System;

using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

public interface ITopic : IDisposable
{
    DomainParticipantInstance Participant { get; }
    ITopicDescription? Topic { get; }
    string Name { get; }
    string TypeName { get; }
    TopicKey Key { get; }

    Type GetDataType();

    IFilteredTopic WithFilter(string topicName, string expression, params string[] parameters);
}
