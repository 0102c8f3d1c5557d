/*
 * Forwards logged errors that carry an exception to App Center crash reporting as handled errors,
 * attaching the message as a property when there is one.
 */
using System;
using System.Collections.Generic;

using Microsoft.AppCenter.Crashes;

using CYMENIA.Common.Diagnostics;

namespace CYMENIA.LogAppenders
{
    public class AppCenterAppender : AbstractLogAppender
    {
        #region ILogAppender

        public override void Log(LogLevel logLevel, String message, int threadId = -1, Exception exception = null)
        {
            // Every other level, and errors without an exception, are dropped.
            if (logLevel == LogLevel.Error && exception != null) {
                var dictionary = default(Dictionary<string, string>);
                // An empty or null message leaves the property dictionary null, so no properties
                // are sent.
                if (string.IsNullOrEmpty(message) == false) {
                    dictionary = new Dictionary<string, string> {
                    {  "message", message }
                    };
                }
                Crashes.TrackError(exception, dictionary);
            }
        }

        #endregion
    }
}
