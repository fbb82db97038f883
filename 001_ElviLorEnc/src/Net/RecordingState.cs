/*
 * Recording states, numbered explicitly from Stop at 0 to Fail at 5.
 */
namespace ElviLor.Enc.Net {
    public enum RecordingState {
        Stop = 0,
        Start = 1,
        Update = 2,
        Complete = 3,
        Write = 4,
        Fail = 5,
    }
}
