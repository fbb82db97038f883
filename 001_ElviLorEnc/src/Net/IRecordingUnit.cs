/*
 * A recording unit for one Type and PubSubType. It has settable recording flag, path and count
 * settings, a serializer, and an observable of status values. Samples are written asynchronously
 * through WriteAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IRecordingUnit
{
    Type Type { get; }
    PubSubType PubSubType { get; }
    string Name { get; }
    bool IsRecordingCount { get; set; }
    int RecordingCount { get; set; }
    bool IsRecording { get; set; }
    string RecordingPath { get; set; }
    ISerializer Serializer { get; }
    IObservable<IRecordingStatus> Status { get; }
    void Update();

    Task WriteAsync(object sample);
}
