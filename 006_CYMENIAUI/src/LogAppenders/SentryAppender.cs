using System;
using CYMENIA.Common.Diagnostics;
using Sentry;

namespace CYMENIA.UI.LogAppenders
{
    /// <summary>
    /// Hands the app's log on to Sentry: errors with an exception are captured as exceptions,
    /// other errors as error messages, and the remaining entries become breadcrumbs that go with
    /// the next report.
    /// </summary>
    public class SentryAppender : AbstractLogAppender
    {
        public override void Log(LogLevel logLevel, string message, int threadId = -1, Exception exception = null)
        {
            if (logLevel == LogLevel.Error)
            {
                if (exception != null)
                {
                    SentrySdk.CaptureException(exception, scope =>
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            scope.SetExtra("message", message);
                        }
                    });
                }
                else
                {
                    SentrySdk.CaptureMessage(message ?? string.Empty, SentryLevel.Error);
                }
            }
            else
            {
                SentrySdk.AddBreadcrumb(message ?? string.Empty, level: logLevel == LogLevel.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Debug);
            }
        }
    }
}
