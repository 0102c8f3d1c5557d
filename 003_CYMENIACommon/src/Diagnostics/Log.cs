/*
 * Static front door to logging. Every method forwards to the Logger property, and while that
 * property is null each message is silently dropped.
 */
using System;
using System.Diagnostics;

namespace CYMENIA.Common.Diagnostics
{
    /// <summary>
    /// Static entry point for logging; messages are passed to the configured <see cref="Logger"/>.
    /// </summary>
    public static class Log
    {
        public static Logger Logger { get; set; }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method, including evaluation of their
        /// arguments, from callers compiled without the DEBUG symbol. Warning and Error have no
        /// such attribute and are kept in every build.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Verbose(string message)
        {
            Logger?.Log(LogLevel.Verbose, message);
        }

        [Conditional("DEBUG")]
        public static void Verbose(string format, params object[] args)
        {
            Logger?.Log(LogLevel.Verbose, string.Format(format, args));
        }

        [Conditional("DEBUG")]
        public static void Debug(string message)
        {
            // Debug messages are sent at LogLevel.Verbose, so the Verbose flag of the Logger's
            // filter also controls them.
            Logger?.Log(LogLevel.Verbose, message);
        }

        [Conditional("DEBUG")]
        public static void Debug(string format, params object[] args)
        {
            Logger?.Log(LogLevel.Verbose, string.Format(format, args));
        }

        public static void Warning(string message)
        {
            Logger?.Log(LogLevel.Warning, message);
        }

        public static void Error(string message, Exception exception = null)
        {
            Logger?.Log(LogLevel.Error, message, exception);
        }
    }
}
