/*
 * Lets XAML show a translated string by key, and gives code-behind a direct way to look one up. In
 * XAML, ProvideValue turns the key in Text into a one-way binding to the indexer of
 * Translator.Instance, so the shown text follows that source rather than being fixed when the page
 * loads. Code calls the static ProvideValue(string), which asks the strings repository for the
 * current application language and falls back to the key. Both interface ProvideValue methods
 * forward to the public instance one. The string constants are the keys that callers pass in.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LeadershipOIApp.Localized
{
    using TinyIoC;

    /// <summary>
    /// Makes Text the content property, so the key can be written as the element's content instead
    /// of as a Text attribute.
    /// </summary>
    [ContentProperty("Text")]
    public class LocalizedExtension : IMarkupExtension<BindingBase>
    {
        public static string ResourceId = "LeadershipOIApp.Localized.Resources";

        /// <summary>
        /// Each constant's value is the key that is looked up, so it must match an entry in the
        /// translation data exactly; some names lack the Key suffix but hold keys all the same.
        /// </summary>
        public const string ErrorGenericTitleKey = "ErrorGenericTitle";

        public const string ErrorAuthenticationTitleKey = "ErrorAuthenticationTitle";

        public const string ErrorUnknownAuthenticationErrorKey = "ErrorUnknownAuthenticationError";

        public const string ErrorServerTitleKey = "ErrorServerTitle";
        public const string ErrorUnableToFindDNSKey = "ErrorUnableToFindDNS";

        public const string ErrorNoLoginAlertMsgKey = "ErrorNoLoginAlertMsg";
        public const string ErrorNoEmailFormatLoginAlertMsgKey = "ErrorNoEmailFormatLoginAlertMsg";
        public const string ErrorWrongLoginAlertMsgKey = "ErrorWrongLoginAlertMsg";

        public const string ErrorWebserviceKey = "ErrorWebservice";

        public const string ErrorNoDataDebugKey = "ErrorNoDataDebug";
        public const string ErrorNoDataReleaseKey = "ErrorNoDataRelease";

        public const string ErrorNoGPSCoordTitleKey = "ErrorNoGPSCoordTitle";
        public const string ErrorNoGPSCoordMsgKey = "ErrorNoGPSCoordMsg";

        public const string ErrorGettingGPSCoordTitleKey = "ErrorGettingGPSCoordTitle";
        public const string ErrorGettingGPSCoordMsgKey = "ErrorGettingGPSCoordMsg";

        /// <summary>
        /// The value differs from GPSSwitchedOffMsg below ("ErrorGPSSwitchedOffMsg" vs
        /// "GPSSwitchedOffMsg"), so these are two separate entries.
        /// </summary>
        public const string ErrorGPSSwitchedOffMsg = "ErrorGPSSwitchedOffMsg";

        public const string ErrorNoInternetTitleKey = "ErrorNoInternetTitle";
        public const string ErrorNoInternetMsgKey = "ErrorNoInternetMsg";

        public const string ErrorNoWifiTitleKey = "ErrorNoWifiTitle";
        public const string ErrorNoWifiMsgKey = "ErrorNoWifiMsg";

        public const string GPSPermissionAskedTitleKey = "GPSPermissionAskedTitle";
        public const string GPSPermissionAskedMsgKey = "GPSPermissionAskedMsg";


        public const string GPSNotInitTitle = "GPSNotInitTitle";
        public const string GPSNotInitMsg = "GPSNotInitMsg";

        public const string GPSNotAllowedTitle = "GPSNotAllowedTitle";
        public const string GPSNotAllowedAndroidMsg = "GPSNotAllowedAndroidMsg";
        public const string GPSNotAllowedIOSMsg = "GPSNotAllowedIOSMsg";

        public const string GPSSwitchedOffTitle = "GPSSwitchedOffTitle";
        public const string GPSSwitchedOffMsg = "GPSSwitchedOffMsg";

        public const string NoGPSCoordinatesTitle = "NoGPSCoordinatesTitle";
        public const string NoGPSCoordinatesMsg = "NoGPSCoordinatesMsg";

        public const string ErrorInitGPSKey = "ErrorInitGPS";
        public const string ErrorGPSPermissionsKey = "ErrorGPSPermissions";

        public const string LocalStorageSectionTitleKey = "LocalStorageSectionTitle";
        public const string NearPlaceSectionTitleKey = "NearPlaceSectionTitle";
        public const string PreviousSectionTitleKey = "PreviousSectionTitle";

        public const string NoDataSectionCellKey = "NoDataSectionCell";
        public const string NoViewAssociatedToDataCellKey = "NoViewAssociatedToDataCell";

        public const string ErrorInvalidEmail = "ErrorInvalidEmail";
        public const string MessageResetPassword = "MessageResetPassword";

        public const string EditWalkthrough = "EditWalkthrough";
        public const string EditWalkthroughNotUpToDate = "EditWalkthroughNotUpToDate";
        public const string NewWalkthroughTitle = "NewWalkthroughTitle";
        public const string NoEditWalkthrough = "NoEditWalkthrough";

        public const string BusinessFieldButton = "BusinessFieldButton";
        public const string ThemeButton = "ThemeButton";

        public const string LogoutTitle = "LogoutTitle";
        public const string LogoutQuestion = "LogoutQuestion";
        public const string Comment = "Comment";
        public const string Validate = "Validate";
        public const string PopupCheckList = "PopupCheckList";
        public const string OK = "OK";
        public const string Validation = "Validation";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string Theme = "Theme";
        public const string PopupTheme = "PopupTheme";

        public const string PermissionGPSCellButtonKey = "PermissionGPSCellButton";

        public const string NewWalkthroughClickedNoLocalDataTitle = "NewWalkthroughClickedNoLocalDataTitle";
        public const string NewWalkthroughClickedNoLocalDataMsg = "NewWalkthroughClickedNoLocalDataMsg";
        public const string NewWalkthroughClickedNoLocalDataCancel = "NewWalkthroughClickedNoLocalDataCancel";
        public const string NewWalkthroughClickedNoLocalDataRetry = "NewWalkthroughClickedNoLocalDataRetry";

        public const string NoLocationName = "NoLocationName";
        public const string WrongLocationId = "WrongLocationId";

        public const string NoThemeName = "NoThemeName";
        public const string WrongThemeId = "WrongThemeId";

        public const string NoLineOfBusinessName = "NoLineOfBusinessName";
        public const string WrongLineOfBusinessId = "WrongLineOfBusinessId";

        public const string AppVersionLabel = "AppVersionLabel";

        public const string BackIconLabel = "BackIconLabel";

        /// <summary>
        /// The name and the value differ: the key looked up is "CancelButton", not "Cancel".
        /// </summary>
        public const string Cancel = "CancelButton";

        public const string LogoutButton = "LogoutButton";

        public const string NewWalkthroughNotCompleteMsg = "NewWalkthroughNotCompleteMsg";

        /// <summary>
        /// The spelling "Appubmit" is part of the key itself, so the stored entry must be spelled
        /// the same way.
        /// </summary>
        public const string NewAppubmitCheckListNotCompleteMsg = "NewAppubmitCheckListNotCompleteMsg";
        public const string NewAppubmitNotCompleteMsg = "NewAppubmitNotCompleteMsg";
        public const string NewAppubmitErrorMsg = "NewAppubmitErrorMsg";

        public const string NewWalkthroughLoseChangesTitle = "NewWalkthroughLoseChangesTitle";
        public const string NewWalkthroughLoseChangesMsg = "NewWalkthroughLoseChangesMsg";
        public const string NewWalkthroughLoseChangesButton = "NewWalkthroughLoseChangesButton";

        public const string NewCheckListLoseChangesTitle = "NewCheckListLoseChangesTitle";
        public const string NewCheckListLoseChangesMsg = "NewCheckListLoseChangesMsg";
        public const string NewCheckListLoseChangesButton = "NewCheckListLoseChangesButton";

        public const string NewWalkthroughDeleteTitle = "NewWalkthroughDeleteTitle";
        public const string NewWalkthroughDeleteMsg = "NewWalkthroughDeleteMsg";
        public const string NewWalkthroughDeleteButton = "NewWalkthroughDeleteButton";

        public const string NewWalkthroughNotUpToDateTitle = "NewWalkthroughNotUpToDateTitle";
        public const string NewWalkthroughNotUpToDateMsg = "NewWalkthroughNotUpToDateMsg";

        public const string Unknown = "Unknown";

        public const string DateFormat = "DateFormat";

        public const string SuccessStatusTitle = "SuccessStatusTitle";
        public const string SuccessStatusMsg = "SuccessStatusMsg";

        public const string ErrorWritingHttpBodyWrongUrlTitle = "ErrorWritingHttpBodyWrongUrlTitle";
        public const string ErrorWritingHttpBodyWrongUrlMsg = "ErrorWritingHttpBodyWrongUrlMsg";

        public const string ErrorWritingHttpBodyNoRequestTitle = "ErrorWritingHttpBodyNoRequestTitle";
        public const string ErrorWritingHttpBodyNoRequestMsg = "ErrorWritingHttpBodyNoRequestMsg";

        public const string ErrorWritingHttpBodyNoDataTitle = "ErrorWritingHttpBodyNoDataTitle";
        public const string ErrorWritingHttpBodyNoDataMsg = "ErrorWritingHttpBodyNoDataMsg";

        public const string ErrorWritingHttpBodyJsonSerializeTitle = "ErrorWritingHttpBodyJsonSerializeTitle";
        public const string ErrorWritingHttpBodyJsonSerializeMsg = "ErrorWritingHttpBodyJsonSerializeMsg";

        public const string UnknownError = "UnknownError";

        public const string CheckListButton = "CheckListButton";
        public const string CheckListButtonRO = "CheckListButtonRO";

        public const string TipsTitle = "TipsTitle";
        public const string TipsPageTitle = "TipsPageTitle";
        public const string HomePageTitle = "HomePageTitle";
        public const string ProfilePageTitle = "ProfilePageTitle";

        public const string Name = "Name";
        public const string NotYet = "NotYet";
        public const string Change = "Change";
        public const string Password = "Password";
        public const string OldPassword = "OldPassword";
        public const string NewPassword = "NewPassword";
        public const string RetypeNewPassword = "RetypeNewPassword";
        public const string Lob = "Lob";
        public const string CountryVisit = "CountryVisit";
        public const string CountryRegistration = "CountryRegistration";
        public const string UseWifiOnly = "UseWifiOnly";
        public const string LineManager = "LineManager";
        public const string Publish = "Publish";
        public const string PublishTitle = "PublishTitle";
        public const string Share = "Share";
        public const string Delete = "Delete";
        public const string LabelEmail = "LabelEmail";
        public const string PublishWarningMessage = "PublishWarningMessage";
        public const string EditVisitPageTitle = "EditVisitPageTitle";
        public const string NewVisitPageTitle = "NewVisitPageTitle";
        public const string LabelWith = "LabelWith";
        public const string SettingsTitle = "SettingsTitle";
        public const string VisitPageTitle = "VisitPageTitle";
        public const string ContactUsTitle = "ContactUsTitle";
        public const string LogOutMenuTitle = "LogOutMenuTitle";
        public const string SendLogsMenuTitle = "SendLogsMenuTitle";

        /// <summary>
        /// The key is inserted verbatim into the binding path, so Text = "OK" produces the path
        /// "[OK]", meaning the indexer of Translator.Instance is called with "OK".
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Parameterless constructor for XAML, which then sets Text as a property or as the
        /// content.
        /// </summary>
        public LocalizedExtension() { }

        /// <summary>
        /// Lets code build the extension with the key already set.
        /// </summary>
        public LocalizedExtension(string text)
        {
            this.Text = text;
        }

        /// <summary>
        /// Each call builds a new Binding, while all of them share the single Translator.Instance
        /// as their source. OneWay means updates flow only from the translator to the target, never
        /// back.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            BindingBase binding = new Binding()
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = Translator.Instance,
            };

            return binding;
        }

        /// <summary>
        /// Lookup for code that needs a plain string rather than a binding. The services are
        /// resolved from App.Container on every call, so later registrations are picked up. Only a
        /// TinyIoC resolution failure is caught, so any exception thrown by GetTranslation reaches
        /// the caller.
        /// </summary>
        public static string ProvideValue(string key)
        {
            try
            {
                // If ILocalize or the repository is not registered, Resolve throws and the catch
                // returns the key unchanged.
                var localize = App.Container.Resolve<ILocalize>();
                var localizedStringRepository = App.Container.Resolve<Repositories.Interfaces.ILocalizedStringsRepository>();
                // Only the two-letter language is used, so regional cultures share one set of
                // translations: "en-GB" and "en-US" both query "en", and "fr-CA" queries "fr".
                string language = localize.ApplicationCulture.TwoLetterISOLanguageName;
                // Example: GetTranslation("OK", "fr") returns the French text if the repository
                // has it; null means there is no entry.
                string translation = localizedStringRepository.GetTranslation(key, language);
                // Only null triggers the fallback; an empty string from the repository is returned
                // as it is.
                if (translation == null)
                {
                    // With the key as fallback, the caller always gets a non-null string for a
                    // non-null key, e.g. "NoThemeName" itself when that entry is missing.
                    translation = key;
                }
                return translation;
            }
            catch (TinyIoCResolutionException)
            {
                //When resolution fails return key as that is unavailable as a translation
                return key;
            }
        }

        /// <summary>
        /// Explicit implementation for the generic interface, so callers that use
        /// IMarkupExtension&lt;BindingBase&gt; get the same Binding as the public method.
        /// </summary>
        BindingBase IMarkupExtension<BindingBase>.ProvideValue(IServiceProvider serviceProvider)
        {
            return (ProvideValue(serviceProvider));
        }

        /// <summary>
        /// The non-generic version returns the same Binding typed as object, so both interface
        /// routes behave the same way.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (ProvideValue(serviceProvider));
        }
    }
}
