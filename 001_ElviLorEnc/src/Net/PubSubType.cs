/*
 * Bit flags for publish and subscribe roles; Both is 0b001|0b010 = 0b011, which is 3.
 */
namespace ElviLor.Enc.Net {
    using System;

    [Flags]
    public enum PubSubType {
        None = 0b000,
        Pub = 0b001,
        Sub = 0b010,
        Both = Pub | Sub
    }
}
