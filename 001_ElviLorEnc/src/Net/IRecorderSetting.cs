/*
 * A recording path, plus a flag and a value for the recording count.
 */
namespace ElviLor.Enc.Net;

public interface IRecorderSetting
{
    string RecordingPath { get; }
    bool IsRecordingCount { get; }
    int RecordingCount { get; }
}
