/*
 * Direction flags; Default and All both equal In combined with Out.
 */
namespace ElviLor.Enc.Net;

[Flags]
public enum TrafficKind
{
    None = 0,
    Out = 1 << 0,  // Send
    In = 1 << 1,   // Receive
    Default = In | Out,
    All = In | Out
}
