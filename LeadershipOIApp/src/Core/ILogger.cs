/*
 * Logging contract: callers set a user name and custom key-value properties, remove them one at a
 * time or in batches, and log plain messages, messages with exceptions, or categorized events
 * described by a sub-category and parameter or by a parameter dictionary.
 */
using System;
using System.Collections.Generic;

namespace LeadershipOIApp.Core
{
    public interface ILogger
    {
        void SetUserName(string userName);
        void SetCustomProperty(string propertyName, string value);
        void SetCustomProperties(Dictionary<string, string> customProperties);
        void RemoveCustomProperty(string propertyName);
        void RemoveCustomProperties(IEnumerable<string> customProperties);
        void Log(string message);
        void Log(string message, Exception exception);
        void Log(string category, string subCategory, string parameter);
        void Log(string category, Dictionary<string, string> parameters);
    }
}
