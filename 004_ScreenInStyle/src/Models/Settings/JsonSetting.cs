/*
 * Stores a settings object of type T as indented JSON at FilePath and reads it back by
 * deserializing the whole file into Settings. LoadOrStore reads the file when it exists and
 * otherwise writes the current Settings, so the first run creates the file. Only subclasses can
 * set FilePath.
 */
using Newtonsoft.Json;
using ScreenInStyle.Common.Models.Settings;
using System.IO;

namespace ScreenInStyle.Models.Settings
{
    public abstract class JsonSetting<T> : SettingBase<T> where T : new()
    {
        public string FilePath { get; protected set; }
        public bool Exists => File.Exists(FilePath);

        public override bool Load()
        {
            var text = File.ReadAllText(FilePath);

            // If the file holds only a JSON null, Settings becomes null.
            Settings = JsonConvert.DeserializeObject<T>(text);

            return true;
        }

        public override bool Store()
        {
            var text = JsonConvert.SerializeObject(Settings, Formatting.Indented);
            File.WriteAllText(FilePath, text);

            return true;
        }

        // Helper function, to check if file exists, if so, load. Else create and store.
        public bool LoadOrStore()
        {
            if (Exists) return Load();
            return Store();
        }
    }
}
