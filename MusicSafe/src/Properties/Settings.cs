namespace MusicSafe.Properties
{
    /// <summary>
    /// The program's settings, read from the applicationSettings section of its config.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The page that holds the newest version number.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8731/msversion.html")]
        public string VersionCheckUrl
        {
            get { return ((string)(this["VersionCheckUrl"])); }
        }
    }
}
