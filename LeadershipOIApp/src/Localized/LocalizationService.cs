/*
 * Sets the app's culture from a language code and broadcasts "LocalizationUpdated" so subscribers
 * can refresh their text. ChangeLanguage turns the code into a CultureInfo, falling back to "en"
 * for a blank, listed or unknown code. It then applies that culture as the default for new threads
 * and to the calling thread. ApplicationCulture reads the calling thread's culture, so it reflects
 * the change at once on that thread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using LeadershipOIApp.Core;

namespace LeadershipOIApp.Localized
{
    public class LocalizationService : ILocalize
    {
        private readonly ILogger logger;
        public LocalizationService(ILogger logger)
        {
            this.logger = logger;
        }

        public CultureInfo DeviceCulture
        {
            get { return CultureInfo.InstalledUICulture; }
        }

        public CultureInfo ApplicationCulture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        /// <summary>
        /// "fr" becomes CultureInfo("fr"), while null or "  " becomes "en".
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            CultureInfo culture;
            try
            {
                if (string.IsNullOrWhiteSpace(languageCode))
                {
                    culture = new CultureInfo("en");
                }
                else
                {
                    // Codes here are replaced with "en" even when CultureInfo would accept them;
                    // Contains matches exactly, so "IV" is not caught.
                    string[] lang = { "iv" };
                    if (lang.Contains(languageCode))
                    {
                        logger.Log($"Not supported culture '{languageCode}' detected. Defaulting to 'en'");
                        languageCode = "en";
                    }

                    culture = new CultureInfo(languageCode);
                }
            }
            catch (CultureNotFoundException ce)
            {
                // An unrecognised name such as "zz-zz" makes the constructor throw, and the catch
                // switches to "en" instead.
                logger.Log($"Failed change language to '{languageCode}'. Defaulting to 'en'", ce);
                culture = new CultureInfo("en");
            }

            // The defaults cover threads created later, and the two lines after them update the
            // current thread right away.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Sent after all four assignments, so subscribers reading ApplicationCulture see the
            // new culture.
            MessagingCenter.Send<LocalizationService>(this, "LocalizationUpdated");
        }

        /// <summary>
        /// Sends the same message without changing culture, so bound text refreshes when only the
        /// translations change.
        /// </summary>
        public void NotifyTranslationRepositoryUpdated()
        {
            MessagingCenter.Send<LocalizationService>(this, "LocalizationUpdated");
        }
    }
}
