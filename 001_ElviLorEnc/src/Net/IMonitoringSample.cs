/*
 * A sample object with its timestamp, its publisher and subscriber numbers, and its channel type.
 */
using System;

using Rti.Dds.Domain;

namespace ElviLor.Enc.Net;

public interface IMonitoringSample
{
    object Sample { get; }
    DateTimeOffset TimeStamp { get; }
    int Pub { get; }
    int Sub { get; }
    ChannelType Channel { get; }
}
