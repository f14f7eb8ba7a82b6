/*
 * Base for web service response models, combining the server's JSON status with an app-side error
 * record. IsValid accepts a response unless either of them carries a non-success code.
 * GetErrorModel builds a failed response of any subclass, SetSuccessfulStatus marks one as
 * successful, and GetErrorMessage picks the text to show, preferring the app error, then the
 * server status, then a generic localized message.
 */
using System;
using LeadershipOIApp.Localized;

namespace LeadershipOIApp
{
    /// <summary>
    /// Represent the status of a webservice transaction.
    /// </summary>
    public abstract class PelsaraModel
    {
        // Global Json Status
        public JsonStatus Status { set; get; }

        // This param will be used for IsNetworkAvailable and ErrorFromWebservice from BaseDbRequest or any other class that you want it to use the function
        public ErrorModel Error { set; get; }

        public bool IsValid
        {
            get
            {
                var isStatusJsonValid = true;
                var isStatusErrorModelValid = true;
                /**
                  Check if the webservice returns an empty status object.
                 */
                if(Status != null) {
                    if(Status.error_code != null) {
                        // A null Status or null error_code counts as valid; otherwise the code
                        // must equal ERROR_CODE_JSON_SUCCESS or "-8", e.g. error_code "-8" with no
                        // Error gives true.
                        isStatusJsonValid = Status.error_code.Equals(GlobalVariablesRequest.ERROR_CODE_JSON_SUCCESS)||Status.error_code.Equals("-8");
                    }
                }
                /**
                  Check if the app has an error instantiated
                 */
                if (Error != null) {
                    // An Error whose ErrorCode is null, such as a freshly created ErrorModel, also
                    // counts as valid.
                    isStatusErrorModelValid = (Error.ErrorCode == null || Error.ErrorCode.Equals(GlobalVariablesRequest.ERROR_CODE_JSON_SUCCESS));
                }
                return isStatusJsonValid && isStatusErrorModelValid;
            }
        }

        public static T GetErrorModel<T>(string errorCode, string errorTitle, string errorMessage) where T : PelsaraModel, new()
        {
            T model = null;
            
            var errorCodeS = errorCode ?? string.Empty;
            var errorMessageS = errorMessage ?? string.Empty;
            
            // Returns null unless both code and message are non-empty, so callers must null-check;
            // e.g. ("", "t", "m") yields null.
            if (errorCodeS.Length > 0 && errorMessageS.Length > 0) {
                model = new T();
                model.Error = new ErrorModel();
                model.Error.ErrorCode = errorCode ?? "-1";
                model.Error.ErrorTitle = errorTitle ?? string.Empty;
                model.Error.ErrorMessage = errorMessage ?? string.Empty;
            }
            return model;
        }

        /// <summary>
        /// Creates Error if it is missing, so afterwards the Error side of IsValid passes and
        /// GetErrorMessage returns the localized success message.
        /// </summary>
        public void SetSuccessfulStatus() {
            if(Error == null) {
                Error = new ErrorModel();
            }
            Error.ErrorCode = GlobalVariablesRequest.ERROR_CODE_JSON_SUCCESS;
            Error.ErrorTitle = "SuccessStatusTitle".ProvideValue();
            Error.ErrorMessage = "SuccessStatusMsg".ProvideValue();
        }

        public string GetErrorMessage()
        {
            string errorMessage = null;
            // The app error's message is used only when its ErrorCode is set; e.g. Error null and
            // Status {error_code "5", error_message "x"} gives the ErrorWebservice text followed
            // by " (5 x)", and with neither source the ErrorNoDataRelease text is returned.
            if (Error != null && Error.ErrorCode != null) {
                errorMessage = Error.ErrorMessage;
            }

            if(errorMessage == null && Status != null && Status.error_code != null && !Status.error_code.Equals(GlobalVariablesRequest.ERROR_CODE_JSON_SUCCESS)) {
                errorMessage = "ErrorWebservice".ProvideValue() + " (" + Status.error_code + " " + Status.error_message + ")";
            }
            else if (errorMessage == null) {
                errorMessage = "ErrorNoDataRelease".ProvideValue();
            }

            return errorMessage;
        }
    }
}
