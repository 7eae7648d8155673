// Stand-in for Windows Phone 8: IsolatedStorageSettings, one dictionary for the app's run that Save() writes into the app's isolated store.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        // each value is kept with its type's name, so that the app's own types come back
        public void Save()
        {
            // Settings reach the store only when Save is called, while Windows Phone also saves
            // them itself when the app closes normally.
            var saved = values.ToDictionary(v => v.Key, v => new[] { v.Value.GetType().FullName + ", " + v.Value.GetType().Assembly.GetName().Name, JsonSerializer.Serialize(v.Value, v.Value.GetType()) });
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
                JsonSerializer.Serialize(stream, saved);
        }

        // a new run of the app reads the settings back
        internal static void Reset()
        {
            applicationSettings = null;
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return settings;
                using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                {
                    foreach (KeyValuePair<string, string[]> v in JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream))
                        settings.values.Add(v.Key, JsonSerializer.Deserialize(v.Value[1], Type.GetType(v.Value[0], true)));
                }
            }
            return settings;
        }
    }
}
