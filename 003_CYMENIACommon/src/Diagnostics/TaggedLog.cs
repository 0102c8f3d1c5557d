/*
 * Wraps the static Log with a fixed prefix, so warnings and errors from one source read like
 * "Parser: message".
 */
using System;
using System.Diagnostics;

namespace CYMENIA.Common.Diagnostics
{
    /// <summary>
    /// Takes a class name to prepend to the existing <see cref="Log"/>
    /// </summary>
    public class TaggedLog
    {
        private string _tag;

        public TaggedLog(string tag)
        {
            // The separator is added once here. A tag "Net" gives "Net: ", and each forwarded
            // message is simply concatenated after it. A null tag yields just ": ".
            _tag = tag + ": ";
        }

        [Conditional("DEBUG")]
        public void Verbose(string message)
        {
        }

        [Conditional("DEBUG")]
        public void Verbose(string format, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        public void Debug(string message)
        {
        }

        [Conditional("DEBUG")]
        public void Debug(string format, params object[] args)
        {
        }

        public void Warning(string message)
        {
            Log.Warning(_tag + message);
        }

        public void Error(string message, Exception exception = null)
        {
            Log.Error(_tag + message, exception);
        }

    }
}
