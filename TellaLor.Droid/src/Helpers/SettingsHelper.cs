using Plugin.Settings;
using TellaLor.Core;

namespace TellaLor.Droid
{
    public static class SettingsHelper
    {
        /// <summary>
        /// A value kept in the settings plugin by earlier versions of the app, else the default.
        /// </summary>
        public static T GetValueOrDefaultFromSettings<T>(string key, T defaultValue)
        {
            var value = CrossSettings.Current.GetValueOrDefault(key, null);
            return value == null ? defaultValue : value.ToTypeValue<T>(defaultValue);
        }
    }
}
