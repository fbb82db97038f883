/*
 * Statistics per type for a publisher, subscriber and channel. They include the count and latest
 * timestamp, along with the contracted, current, mean, minimum and maximum periods, all held as
 * doubles.
 */
using System;

namespace ElviLor.Enc.Net;

public interface IMonitoringStats
{
    Type Type { get; }
    int Pub { get; }
    int Sub { get; }
    DateTimeOffset LatestTimeStamp { get; }
    ChannelType Channel { get; }
    double Count { get; }
    double ContractedPeriod { get; }
    double CurrentPeriod { get; }
    double MeanPeriod { get; }
    double MinPeriod { get; }
    double MaxPeriod { get; }
}
