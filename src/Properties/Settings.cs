/*
 * Holds the user-scoped settings behind one shared instance reached through Default. Each property
 * reads and writes the base indexer under its own name. The default values apply until Save stores
 * a value.
 */
using System.Configuration;

namespace Clutter_Cloak.Properties
{
    // The stored settings: user-scoped, so that Save() keeps them for the next start.
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The settings dialog tells the user that a change here takes effect only at the next
        /// start.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool TaskbarMode
        {
            // The indexer returns object, so the unboxing cast works only while the stored value
            // is exactly a bool. The key string must match the property name.
            get { return ((bool)(this["TaskbarMode"])); }
            set { this["TaskbarMode"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool CoverAllScreens
        {
            get { return ((bool)(this["CoverAllScreens"])); }
            set { this["CoverAllScreens"] = value; }
        }

        // Percent.
        [UserScopedSetting()]
        [DefaultSettingValue("90")]
        public int CloakOpacity
        {
            // The settings dialog loads this into an up-down limited to 1–100, so a stored value
            // outside that range makes the dialog throw when it opens.
            get { return ((int)(this["CloakOpacity"])); }
            set { this["CloakOpacity"] = value; }
        }

        // MOD_ALT = 1, MOD_CONTROL = 2, MOD_SHIFT = 4, MOD_WIN = 8; codes are virtual-key codes (Keys).
        // Normal: Ctrl+Alt+C.
        [UserScopedSetting()]
        [DefaultSettingValue("3")]
        public uint HotKeyModifiers
        {
            // The default 3 is MOD_ALT | MOD_CONTROL (1 | 2), and the default code 67 is Keys.C.
            get { return ((uint)(this["HotKeyModifiers"])); }
            set { this["HotKeyModifiers"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("67")]
        public uint HotKeyCode
        {
            get { return ((uint)(this["HotKeyCode"])); }
            set { this["HotKeyCode"] = value; }
        }

        // Photo/video: Ctrl+Alt+P.
        [UserScopedSetting()]
        [DefaultSettingValue("3")]
        public uint PhotoHotKeyModifiers
        {
            get { return ((uint)(this["PhotoHotKeyModifiers"])); }
            set { this["PhotoHotKeyModifiers"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("80")]
        public uint PhotoHotKeyCode
        {
            // 80 is Keys.P and 66 is Keys.B, each paired with the same modifier value 3.
            get { return ((uint)(this["PhotoHotKeyCode"])); }
            set { this["PhotoHotKeyCode"] = value; }
        }

        // Blind input: Ctrl+Alt+B.
        [UserScopedSetting()]
        [DefaultSettingValue("3")]
        public uint BlindHotKeyModifiers
        {
            get { return ((uint)(this["BlindHotKeyModifiers"])); }
            set { this["BlindHotKeyModifiers"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("66")]
        public uint BlindHotKeyCode
        {
            get { return ((uint)(this["BlindHotKeyCode"])); }
            set { this["BlindHotKeyCode"] = value; }
        }

        // Pixels: the run of one colour that marks a picture's edge.
        [UserScopedSetting()]
        [DefaultSettingValue("100")]
        public int MinBorderLength
        {
            // The settings dialog's up-down accepts only 2–10000.
            get { return ((int)(this["MinBorderLength"])); }
            set { this["MinBorderLength"] = value; }
        }
    }
}
