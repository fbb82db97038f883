/*
 * LoggerTarget flags combine outputs, with All setting all four bits; LoggerType picks a single
 * logger kind.
 */
namespace ElviLor.Enc.Common;

[Flags]
public enum LoggerTarget
{
    None = 0,
    Console = 1 << 0,
    File = 1 << 1,
    Debug = 1 << 2,
    EventLog = 1 << 3,
    All = Console | File | Debug | EventLog
}

public enum LoggerType
{
    Console,
    EventLog
}
