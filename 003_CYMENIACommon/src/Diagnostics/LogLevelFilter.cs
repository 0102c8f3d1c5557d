/*
 * Bit flags, one per level, where All (0x7) combines Verbose, Warning and Error.
 */
using System;

namespace CYMENIA.Common.Diagnostics {
    [Flags]
    public enum LogLevelFilter {
        None = 0x0,
        Verbose = 0x1,
        Warning = 0x2,
        Error = 0x4,
        All = 0x7
    }
}
