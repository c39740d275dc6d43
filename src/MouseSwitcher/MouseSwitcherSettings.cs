using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Gma.UserActivityMonitor;
using System.Windows.Taskbar;

namespace MouseSwitcher
{
    /// <summary>
    /// Settings are read from the registry on every access, so a changed value takes effect on the
    /// next hook event without restarting.
    /// </summary>
    static class MouseSwitcherSettings
    {
        static bool getBooleanValue(String settingName, bool defaultValue) {
            // The stored value is stringified then parsed, so it must read "True" or "False"; any
            // other text throws FormatException.
            using (RegistryKey key = Application.UserAppDataRegistry)
                return bool.Parse(key.GetValue(settingName, defaultValue).ToString());
        }

        public static bool SwitchingEnabled {
            get { return getBooleanValue("SwitchingEnabled", true); }
        }

        public static bool AutoSwitchEnabled {
            get { return getBooleanValue("AutoSwitchEnabled", true); }
        }
    }
}
