namespace PELSARA.Abstractions.Localization
{
    /// <summary>
    /// Interface for an exposing a <see cref="LocalizedString"/> collection populated with the respective value(s) defined within an assembly.
    /// </summary>
    public interface ILocalizationService
    {
        /// <summary>
        /// Adds a localized string to the collection of localized strings
        /// </summary>
        void AddString(string group, string code, string description, bool isHtml = false);
    }
}
