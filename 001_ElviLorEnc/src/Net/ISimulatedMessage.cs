/*
 * A simulated sample with its timestamp, publish or subscribe direction, channel type and domain.
 * It also carries the simulation unit and recording unit linked to it.
 */
using System;

using Rti.Dds.Domain;

namespace ElviLor.Enc.Net;

public interface ISimulatedMessage
{
    object Sample { get; }
    DateTimeOffset TimeStamp { get; }
    PubSubType PubSub { get; }
    ChannelType Channel { get; }
    int Domain { get; }

    ISimulationUnit SimulationUnit { get; }
    IRecordingUnit RecordingUnit { get; }
}
