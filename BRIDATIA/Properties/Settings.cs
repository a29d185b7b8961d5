/*
 * Declares three user-scoped preferences with their defaults, all reached through one shared
 * instance whose properties read and write the base class's store by name.
 */
using System.Configuration;

namespace BRIDATIA.Properties
{
    /// <summary>
    /// User settings of the FWU screen, kept between runs by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SettingAutoReArrange
        {
            // The key must equal the property's name; any other string throws at run time.
            get { return (bool)this["SettingAutoReArrange"]; }
            set { this["SettingAutoReArrange"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SettingAutomaticallyStartUpgrade
        {
            get { return (bool)this["SettingAutomaticallyStartUpgrade"]; }
            set { this["SettingAutomaticallyStartUpgrade"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SettingSelectedModel
        {
            get { return (string)this["SettingSelectedModel"]; }
            set { this["SettingSelectedModel"] = value; }
        }
    }
}
