/*
 * Fans each message out to a list of appenders. It first checks the message's level against a flag
 * filter, then stamps it once with a thread id taken from a function injected at construction.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Diagnostics
{
    /// <summary>
    /// Central logger object that receives logging messages and pushes to to the
    /// different log appenders.
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// Called once per accepted message, and the same id is passed to every appender for that
        /// message.
        /// </summary>
        private readonly Func<int> _currentThreadId;

        /// <summary>
        /// A mutable list, so appenders can be added or removed after construction. Changing it
        /// from inside an appender while Log is iterating makes the foreach throw
        /// InvalidOperationException.
        /// </summary>
        public List<ILogAppender> Appenders { get; }

        public LogLevelFilter LevelFilter { get; set; }

        public string Id { get; set; }

        public Logger(Func<int> currentThreadId, params ILogAppender[] appenders)
        {
            Appenders = new List<ILogAppender>(appenders);
            LevelFilter = LogLevelFilter.All;
            _currentThreadId = currentThreadId;
        }

        public void Log(LogLevel logLevel, string message, Exception exception = null)
        {
            // Each known level passes only if its matching flag is set in LevelFilter. For
            // example, with the filter set to Warning | Error, a Verbose message returns here
            // before any appender sees it. A value outside the three levels throws instead of
            // being passed on.
            switch (logLevel)
            {
                case LogLevel.Verbose:
                    if (!LevelFilter.HasFlag(LogLevelFilter.Verbose))
                    {
                        return;
                    }

                    break;
                case LogLevel.Warning:
                    if (!LevelFilter.HasFlag(LogLevelFilter.Warning))
                    {
                        return;
                    }

                    break;
                case LogLevel.Error:
                    if (!LevelFilter.HasFlag(LogLevelFilter.Error))
                    {
                        return;
                    }

                    break;
                default:
                    // Filter out logLevels that we don't know about.
                    throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
            }

            // The thread id is read only after filtering, so rejected messages never call the
            // injected function.
            int threadId = _currentThreadId();
            foreach (var logAppender in Appenders)
            {
                logAppender.Log(logLevel, message, threadId, exception);
            }
        }
    }
}
