/*
 * Application settings that hold the driver configuration and the remote configuration as
 * XML-serialized values, through one synchronized shared instance. The default driver
 * configuration defines a single instance named "default" on serial COM1 at 57600 baud.
 * EcrCtrl.TryLocalConfig can replace either value in memory.
 */
using System.Configuration;

namespace Draveren.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the settings so that access to them is thread-safe.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<EcrCtrlConfig><Instances><Instance name=\"default\"><DRAVEREN port=\"serial://com:1\" baudrate=\"57600\" /></Instance></Instances></EcrCtrlConfig>")]
        public EcrCtrlConfig EcrConfig
        {
            get { return (EcrCtrlConfig)this["EcrConfig"]; }
            set { this["EcrConfig"] = value; }
        }

        [ApplicationScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<RemoteConfig />")]
        public Remoting.RemoteConfig RemoteConfig
        {
            get { return (Remoting.RemoteConfig)this["RemoteConfig"]; }
            set { this["RemoteConfig"] = value; }
        }
    }
}
