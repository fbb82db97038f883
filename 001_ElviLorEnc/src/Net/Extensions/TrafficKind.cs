/*
 * Out and In are bit flags; Default and All are both Out|In, which is 3.
 */
namespace ElviLor.Enc.Net.Extensions {
    using System;

    [Flags]
    public enum TrafficKind {
        None = 0,
        Out = 0x01,
        In = 0x02,
        Default = Out | In,
        All = Out | In,
    }
}
