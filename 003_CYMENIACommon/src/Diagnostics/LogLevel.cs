/*
 * Log severity, ascending from Verbose (0) to Error (2).
 */
namespace CYMENIA.Common.Diagnostics {
    public enum LogLevel {
        Verbose = 0,
        Warning = 1,
        Error = 2
    }
}
