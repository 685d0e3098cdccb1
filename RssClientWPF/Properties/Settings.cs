/*
 * Typed access to four user-scoped settings, each falling back to its DefaultSettingValue when
 * nothing is stored. App reads the listen address, port and send size once in OnStartup.
 */
using System.Configuration;

namespace RssClientWPF.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so it can be used from several threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool showProperties
        {
            get { return (bool)this["showProperties"]; }
            set { this["showProperties"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string listenAddress
        {
            get { return (string)this["listenAddress"]; }
            set { this["listenAddress"] = value; }
        }

        /// <summary>
        /// IPEndPoint throws when this lies outside 0 to 65535.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5150")]
        public int listenPort
        {
            get { return (int)this["listenPort"]; }
            set { this["listenPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("65536")]
        public int maxSendSize
        {
            // Copied into the service once at startup, so later changes to this value do not reach
            // a running server.
            get { return (int)this["maxSendSize"]; }
            set { this["maxSendSize"] = value; }
        }
    }
}
