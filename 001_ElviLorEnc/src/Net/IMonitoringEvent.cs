/*
 * A monitoring event made of a timestamp and a textual event.
 */
using System;

using Rti.Dds.Domain;

namespace ElviLor.Enc.Net;

public interface IMonitoringEvent
{
    DateTimeOffset TimeOffset { get; }
    string Event { get; }

}
