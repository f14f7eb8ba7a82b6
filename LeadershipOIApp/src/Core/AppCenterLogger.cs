using LeadershipOIApp.Helpers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LeadershipOIApp.Core
{
    [ExcludeFromCodeCoverage]
    public class AppCenterLogger : BaseLogger
    {
        #region PUBLIC_METHODS
        //
        // Logs the message and exception.
        //
        // @param message
        //     The message.
        // @param exception
        //     The exception.
        public override void Log(string message, Exception exception)
        {
            if (!string.IsNullOrEmpty(message))
            {
                var parameters = new Dictionary<string, string> { { "Message", message } };
                Crashes.TrackError(exception, parameters);
                this.Log(message, exception.GetDetails());
            }
            else
            {
                Crashes.TrackError(exception);
                this.Log("Exception Details", exception.GetDetails());
            }
        }

        // Logs the category and parameters.
        //
        // @param category
        //     The category.
        // @param parameters
        //     The parameters.
        public override void Log(string category, Dictionary<string, string> parameters)
        {
            PrependCustomProperties(ref parameters);
            if (parameters != null)
                Analytics.TrackEvent(category, parameters);
            else
                Analytics.TrackEvent(category);
        }

        // Sets the user name.
        //
        // @param userId
        //     Name of the user.
        public override void SetUserName(string userId)
        {
            base.SetUserName(userId);
            AppCenter.SetUserId(userId);
        }
        #endregion
    }
}
