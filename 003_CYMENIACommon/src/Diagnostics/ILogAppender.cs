/*
 * A log sink that formats an entry string or logs an entry, with an optional thread id (default
 * -1) and exception.
 */
using System;

namespace CYMENIA.Common.Diagnostics {
    public interface ILogAppender {
        string StringEntry(LogLevel logLevel, string message, int threadId);
        void Log(LogLevel logLevel, string message, int threadId = -1, Exception exception = null);
    }
}
