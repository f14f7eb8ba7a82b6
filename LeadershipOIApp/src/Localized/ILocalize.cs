/*
 * Exposes the device and application cultures, switches language by language code, and signals
 * that the translations changed.
 */
using System.Globalization;

namespace LeadershipOIApp.Localized
{
    public interface ILocalize
    {
        CultureInfo DeviceCulture { get; }

        CultureInfo ApplicationCulture { get; }

        void ChangeLanguage(string languageCode);

        void NotifyTranslationRepositoryUpdated();
    }
}
