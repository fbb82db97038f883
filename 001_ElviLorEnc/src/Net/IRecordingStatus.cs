/*
 * A status snapshot of a recording unit: timestamp, type, current count and recording state.
 */
using System;

namespace ElviLor.Enc.Net;

public interface IRecordingStatus
{
    DateTimeOffset TimeStamp { get; }
    Type Type { get; }
    IRecordingUnit Unit { get; }
    int CurrentCount { get; }
    RecordingState State { get; }
}
