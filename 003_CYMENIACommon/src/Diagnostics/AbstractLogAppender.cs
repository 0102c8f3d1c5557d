/*
 * Base for log appenders: subclasses implement Log, and StringEntry builds one line such as
 * "[time] <WARNING> (TID: 7) text" from the local time, the upper-cased level, the thread id and
 * the message.
 */
using System;

namespace CYMENIA.Common.Diagnostics
{
    public abstract class AbstractLogAppender : ILogAppender
    {
        public abstract void Log(LogLevel logLevel, string message, int threadId = -1, Exception exception = null);

        public virtual string StringEntry(LogLevel logLevel, string message, int threadId)
        {
            return string.Format("[{0}] <{1}> (TID: {2}) {3}", DateTime.Now, logLevel.ToString().ToUpper(), threadId,
                message);
        }
    }
}
