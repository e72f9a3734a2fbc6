/*
 * Exposes the add-in's application-scoped settings as read-only properties through one shared
 * instance. Each getter reads its value by name from the ApplicationSettingsBase indexer, which
 * yields the configured value or else the DefaultSettingValue on that property, so the name string
 * inside each getter must match its property name. With no setters, these values cannot be changed
 * or saved at runtime; they come only from configuration or the defaults.
 */
namespace Calrerel.ConduitStudio.Revit.Properties
{
    /// <summary>
    /// Application settings of the add-in. The analytics and update addresses point at this
    /// machine; the request URL is analyticsMeasureID + user id + analyticsAPISecret + software +
    /// analyticsEventName + tool + analyticsToolAction + action.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Built once, when the class is first used. Synchronized marks the instance so that
        /// settings access from callers on different threads is locked.
        /// </summary>
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        /// <summary>
        /// Every caller reads this same instance, so values are loaded once and then shared.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Number formats chosen by the length of the starting number.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public string numberOneDigit
        {
            // Each default holds as many zeros as its digit count. In a .NET custom numeric format
            // each 0 is a digit placeholder, so "000" renders 7 as "007" and leaves 1234 as
            // "1234".
            get { return (string)this["numberOneDigit"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("00")]
        public string numberTwoDigit
        {
            get { return (string)this["numberTwoDigit"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("000")]
        public string numberThreeDigit
        {
            get { return (string)this["numberThreeDigit"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0000")]
        public string numberFourDigit
        {
            get { return (string)this["numberFourDigit"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("00000")]
        public string numberFiveDigit
        {
            get { return (string)this["numberFiveDigit"]; }
        }

        /// <summary>
        /// The analytics defaults are query fragments. The first ends in a user key, and each of
        /// the others begins with &amp; and ends with =, so every value is appended directly after
        /// its fragment with no separator added.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1/analytics/collect?user=")]
        public string analyticsMeasureID
        {
            get { return (string)this["analyticsMeasureID"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("&software=")]
        public string analyticsAPISecret
        {
            get { return (string)this["analyticsAPISecret"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("&tool=")]
        public string analyticsEventName
        {
            get { return (string)this["analyticsEventName"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("&action=")]
        public string analyticsToolAction
        {
            get { return (string)this["analyticsToolAction"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("POST")]
        public string analyticsAPIMethod
        {
            get { return (string)this["analyticsAPIMethod"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("application/x-www-form-urlencoded")]
        public string analyticsAPIContentType
        {
            get { return (string)this["analyticsAPIContentType"]; }
        }

        /// <summary>
        /// Request body; empty, as the values travel in the address.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string analyticsPostData
        {
            get { return (string)this["analyticsPostData"]; }
        }

        /// <summary>
        /// Strings.Updater_2810 reads this on each access, so a configured value overrides this
        /// default wherever that property is used.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1/conduit-studio/updates")]
        public string updaterAddress
        {
            get { return (string)this["updaterAddress"]; }
        }
    }
}
