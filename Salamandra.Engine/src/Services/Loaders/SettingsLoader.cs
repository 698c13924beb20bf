/*
 * Loads and saves a settings object of type T as JSON at baseFolder/fileName, using the shared
 * serializer settings. A missing file, or one that deserializes to null, yields a new T, so
 * LoadSettings always returns an instance. SaveSettings overwrites the file.
 */
using System.IO;
using Newtonsoft.Json;
using Salamandra.Common.Utils;

namespace Salamandra.Engine.Services.Loaders
{
    public class SettingsLoader<T> where T : class, new()
    {
        private readonly string _baseFolder;
        private readonly string _fileName;

        public string FilePath => Path.Combine(_baseFolder, _fileName);

        public SettingsLoader(string baseFolder, string fileName)
        {
            _baseFolder = baseFolder;
            _fileName = fileName;
        }

        public T LoadSettings()
        {
            T settings = null;

            if (File.Exists(FilePath))
            {
                settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath), JsonUtils.SerializerSettings);
            }

            if (settings == null)
            {
                settings = new T();
            }

            return settings;
        }

        public void SaveSettings(T settings)
        {
            var json = JsonConvert.SerializeObject(settings, JsonUtils.SerializerSettings);
            // WriteAllText without an encoding writes UTF-8, unlike the loaders that use
            // Encoding.Default.
            File.WriteAllText(FilePath, json);
        }
    }
}
