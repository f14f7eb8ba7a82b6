/*
 * Holds app-wide shared values: message and database-name constants, device and app info fields
 * that start as "Unknown" or empty, and a fixed colour palette. The info fields are plain static
 * strings rather than const or readonly, so any code can assign them at runtime, and readers see
 * whatever was last stored.
 */
using Xamarin.Forms;

namespace LeadershipOIApp
{
    public class GlobalAppVariables
    {
        /// <summary>
        /// These are const, so their text is copied into each assembly that uses them, and changing
        /// one means rebuilding those assemblies.
        /// </summary>
        public const string DISPLAY_POPUP = "CustomPopup";
        public const string PROFILE_UPDATED = "ProfileUpdated";
        public const string LOCALIZATION_UPDATED = "LocalizationUpdated";
        public const string DB_NAME = "oi-lead-adviser.db3";
        /// <summary>
        /// AppVersion and OsType start as "Unknown", while the device fields below start empty, so
        /// readers see different defaults before assignment.
        /// </summary>
        public static string AppVersion = "Unknown";
        public static string OsType = "Unknown";
        public static string UniqueIdentifier = "";
        public static string SystemVersion = "";
        public static string SystemName = "";
        public static string ModelType = "";
        /// <summary>
        /// The array holds 18 colours, so valid indexes are 0 to 17 and index 18 throws
        /// IndexOutOfRangeException. Readonly only stops the field from being pointed at another
        /// array; its elements can still be overwritten.
        /// </summary>
        public static readonly Color[] VisitsColors = new Color[] { Color.FromHex("#FF6600"),
                                                        Color.FromHex("#999999"),
                                                        Color.FromHex("#00CCFF"),
                                                        Color.FromHex("#99CC00"),
                                                        Color.FromHex("#FF0000"),
                                                        Color.FromHex("#FFCF00"),
                                                        Color.FromHex("#009D9E"),
                                                        Color.FromHex("#FF9900"),
                                                        Color.FromHex("#E4572E"),
                                                        Color.FromHex("#F0F66E"),
                                                        Color.FromHex("#F0F8EA"),
                                                        Color.FromHex("#A8C686"),
                                                        Color.FromHex("#9D9C62"),
                                                        Color.FromHex("#FCAA67"),
                                                        Color.FromHex("#B0413E"),
                                                        Color.FromHex("#FFFFC7"),
                                                        Color.FromHex("#548687"),
                                                        Color.FromHex("#473335"),
        };
    }
}
