/*
 * A log appender whose Log override discards every message it receives.
 */
using System;

namespace CYMENIA.Common.Diagnostics
{
  public class SystemAppender : AbstractLogAppender
  {
    public override void Log(LogLevel logLevel, String message, Int32 threadId = -1, Exception exception = null)
    {
    }
  }
}
