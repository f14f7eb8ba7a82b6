/*
 * Logs exceptions by turning their details into a parameter dictionary under the message, or under
 * "Exception Details" when the message is empty. Each event becomes one text line: a tag, the
 * local time to milliseconds, the managed thread id and the category, then the parameters after
 * custom properties and the user name are merged in.
 */
using LeadershipOIApp.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace LeadershipOIApp.Core
{
    [ExcludeFromCodeCoverage]
    public class DebugLogger : BaseLogger
    {
        #region PUBLIC_METHODS

        // Logs the message and exception.
        //
        // @param message
        //     The message.
        // @param exception
        //     The exception.
        public override void Log(string message, Exception exception)
        {
            if (!string.IsNullOrEmpty(message))
                this.Log(message, exception.GetDetails());
            else
                this.Log("Exception Details", exception.GetDetails());
        }

        public override void Log(string category, Dictionary<string, string> parameters)
        {
            var message = $"[OILeadAdviser] {DateTime.Now:MM/dd/yyyy HH:mm:ss.fff} Thread: {Thread.CurrentThread.ManagedThreadId} {category}";
            PrependCustomProperties(ref parameters);
            if (parameters != null)
                message = $"{message}: {string.Join(" | ", parameters.Select(x => x.Key + "=" + x.Value))}";
        }
        #endregion
    }
}
