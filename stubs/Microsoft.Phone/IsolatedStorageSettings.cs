// Stand-in for the Windows Phone IsolatedStorageSettings, which .NET lacks: the settings are kept in
// a file of the app's isolated store and read back at the next start.
using System.Collections.Generic;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        /// <summary>
        /// Values are kept as JSON here, where the phone uses DataContractSerializer, so a type can
        /// serialize differently.
        /// </summary>
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        static readonly Lazy<IsolatedStorageSettings> applicationSettings = new Lazy<IsolatedStorageSettings>(Load);
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings.Value; }
        }

        /// <summary>
        /// One line a setting: its key, its type and its value in JSON.
        /// </summary>
        static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
            {
                using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split('\t', 3);
                        settings.values[parts[0]] = JsonSerializer.Deserialize(parts[2], Type.GetType(parts[1], true), Options);
                    }
                }
            }
            return settings;
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        /// <summary>
        /// Settings persist only when Save is called here; on the phone they are also saved when
        /// the app exits.
        /// </summary>
        public void Save()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (StreamWriter writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
            {
                foreach (KeyValuePair<string, object> setting in values)
                {
                    Type type = setting.Value.GetType();
                    writer.WriteLine(setting.Key + "\t" + type.AssemblyQualifiedName + "\t" + JsonSerializer.Serialize(setting.Value, type, Options));
                }
            }
        }
    }
}
