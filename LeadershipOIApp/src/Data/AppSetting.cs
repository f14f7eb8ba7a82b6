namespace LeadershipOIApp.Data
{
    /// <summary>
    /// A setting of this device (table LocalSettings), e.g. "UseWifiOnly" = "true".
    /// </summary>
    public class AppSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
