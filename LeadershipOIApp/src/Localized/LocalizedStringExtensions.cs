namespace LeadershipOIApp.Localized
{
    public static class LocalizedStringExtensions
    {
        /// <summary>
        /// "Key".ProvideValue() is the same lookup as LocalizedExtension.ProvideValue("Key").
        /// </summary>
        public static string ProvideValue(this string key)
        {
            return LocalizedExtension.ProvideValue(key);
        }
    }
}
