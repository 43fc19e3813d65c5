// Stand-in for Xam.Plugins.Settings, which no registry serves here: string settings kept in a
// file in the app's personal folder, so that they persist across starts of the app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        /// <summary>
        /// Values are kept as JSON in a file in the personal folder, read whole on every call and
        /// rewritten on every change, unlike the plugin, which on Android keeps them in shared
        /// preferences.
        /// </summary>
        class FileSettings : ISettings
        {
            static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

            Dictionary<string, string> Load()
            {
                return File.Exists(FileName) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName)) : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (this) return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (this)
                {
                    var values = Load();
                    values[key] = value;
                    File.WriteAllText(FileName, JsonConvert.SerializeObject(values));
                }
                return true;
            }

            public void Remove(string key)
            {
                lock (this)
                {
                    var values = Load();
                    if (values.Remove(key))
                        File.WriteAllText(FileName, JsonConvert.SerializeObject(values));
                }
            }
        }
    }
}
