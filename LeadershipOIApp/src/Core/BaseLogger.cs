using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace LeadershipOIApp.Core
{
    public abstract class BaseLogger : ILogger
    {
        #region PUBLIC_PROPERTIES
        // Gets or sets the custom properties.
        public virtual Dictionary<string, string> CustomProperties { get; set; } = new Dictionary<string, string>();
        #endregion

        #region PUBLIC_METHODS
        // Gets the name of the user.
        //
        // @return The name of the user.
        public virtual string UserName { get; private set; }

        // Logs the message and exception.
        //
        // @param message
        //     The message.
        // @param exception
        //     The exception.
        public abstract void Log(string message, Exception exception);

        // Logs the message.
        //
        // @param message
        //     The message.
        public virtual void Log(string message)
        {
            this.Log(message, new Dictionary<string, string>());
        }

        // Logs the category, subcategory, and parameter.
        //
        // @param category
        //     The category.
        // @param subCategory
        //     The sub category.
        // @param parameter
        //     The parameter.
        public virtual void Log(string category, string subCategory, string parameter)
        {
            if (string.IsNullOrEmpty(subCategory))
                this.Log(category);
            else
                this.Log(category, new Dictionary<string, string>() { { subCategory, parameter } });
        }

        // Logs the category and parameters.
        //
        // @param category
        //     The category.
        // @param parameters
        //     The parameters.
        public abstract void Log(string category, Dictionary<string, string> parameters);

        // Sets the user name.
        //
        // @param userName
        //     Name of the user.
        public virtual void SetUserName(string userName)
        {
            this.UserName = userName;
        }

        // Sets the custom property
        //
        // @param propertyName
        //     Name of the custom property
        // @param Value
        //     Value of the custom property
        public virtual void SetCustomProperty(string propertyName, string value)
        {
            if (this.CustomProperties.ContainsKey(propertyName))
                this.CustomProperties[propertyName] = value;
            else
                this.CustomProperties.Add(propertyName, value);
        }

        // Sets the custom properties
        //
        // @param customProperties
        //     Dictionary of custome properties
        public virtual void SetCustomProperties(Dictionary<string, string> customProperties)
        {
            if (customProperties == null || customProperties.Count == 0)
                return;
            customProperties.ForEach(p => { this.SetCustomProperty(p.Key, p.Value); });
        }

        // Removes the custom property
        //
        // @param propertyName
        //     Name of the custom property
        public virtual void RemoveCustomProperty(string propertyName)
        {
            if (this.CustomProperties.ContainsKey(propertyName))
                this.CustomProperties.Remove(propertyName);
        }

        // Removes the custom properties
        //
        // @param customProperties
        //     Names of the custom properties
        public virtual void RemoveCustomProperties(IEnumerable<string> customProperties)
        {
            customProperties.ForEach(p => { this.RemoveCustomProperty(p); });
        }
        #endregion

        #region PROTECTED_METHODS

        // Prepends custom properties to logged properties
        //
        // @param originalList
        //     Original list of properties
        protected void PrependCustomProperties(ref Dictionary<string, string> originalList)
        {
            if (this.CustomProperties?.Count > 0 || !string.IsNullOrWhiteSpace(this.UserName))
            {
                if (originalList == null)
                    originalList = new Dictionary<string, string>();
                if (!originalList.ContainsKey("UserName"))
                    originalList.Add("UserName", this.UserName);
                foreach (var prop in this.CustomProperties)
                {
                    if (!originalList.ContainsKey(prop.Key))
                        originalList.Add(prop.Key, prop.Value);
                }
            }
        }
        #endregion
    }
}
