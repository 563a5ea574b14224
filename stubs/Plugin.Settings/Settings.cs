// Stand-in for the settings plugin: the device's settings, kept in settings.json under the device's
// data folder (LANDEDOR_DATA_DIR, else <temp>/landedor-device), read at first use, written on each change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// Strings only here; the real plugin also has overloads for other value types and an
        /// optional file name.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> settings = new Lazy<ISettings>(() => new SettingsImplementation());

        public static ISettings Current => settings.Value;
    }

    internal class SettingsImplementation : ISettings
    {
        private readonly string file;
        private readonly Dictionary<string, string> values;

        public SettingsImplementation()
        {
            var folder = Environment.GetEnvironmentVariable("LANDEDOR_DATA_DIR");
            file = Path.Combine(string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "landedor-device") : folder, "settings.json");
            values = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        // A null value leaves no setting, so the next read gets its default.
        public bool AddOrUpdateValue(string key, string value)
        {
            lock (values)
            {
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save();
            }
            return true;
        }

        public void Remove(string key)
        {
            lock (values)
            {
                values.Remove(key);
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }
    }
}
