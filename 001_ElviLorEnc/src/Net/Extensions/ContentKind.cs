/*
 * Flag values for content kinds; Default equals None (zero), so All is 0|1|2 = 3.
 */
namespace ElviLor.Enc.Net.Extensions {
    using System;

    [Flags]
    public enum ContentKind {
        None = 0,
        Default = 0,
        User = 1,
        Encrypted = 2,
        All = Default | User | Encrypted,
    }
}
