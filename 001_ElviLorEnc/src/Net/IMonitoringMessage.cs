/*
 * A timestamped monitoring message with publisher and subscriber numbers, channel type, type text
 * and info text.
 */
using System;

namespace ElviLor.Enc.Net;

public interface IMonitoringMessage
{
    DateTimeOffset TimeOffset { get; }
    int Pub { get; }
    int Sub { get; }
    ChannelType Channel { get; }
    string Type { get; }
    string Info { get; }
}
