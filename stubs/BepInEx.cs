// Stand-in for the BepInEx mod loader, not BepInEx itself: written from ItemRecipes' callers. A plugin is a
// MonoBehaviour with a logger and a config file kept in BepInEx/config/<guid>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), false);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        // BepInEx's default log levels leave Debug out of the console.
        public void LogDebug(object data) { }
    }
}

namespace BepInEx.Configuration
{
    // Read when created; an entry is written when it is bound and again each time its value is set.
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> read = new();
        readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            string section = "";
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    if (line.StartsWith('[')) section = line.Trim('[', ']');
                    else if (!line.StartsWith('#') && line.IndexOf('=') is int eq && eq > 0)
                        read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;
            entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (read.TryGetValue((section, key), out string text))
                entry.value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so a key read from the file but never bound is gone
        /// after the first save. BepInEx keeps such orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (ConfigEntryBase e in section)
                    text.Append($"## {e.Description}\n# Setting type: {e.SettingType.Name}\n# Default value: {e.DefaultText}\n{e.Key} = {e.Text}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected init; }
        public string Key { get; protected init; }
        public string Description { get; protected init; }
        public abstract Type SettingType { get; }
        internal abstract string Text { get; }
        internal abstract string DefaultText { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        readonly T defaultValue;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T defaultValue)
        {
            this.file = file;
            Section = section; Key = key; Description = description;
            this.defaultValue = value = defaultValue;
        }

        /// <summary>
        /// Every set saves the file, even when the value is unchanged. BepInEx skips an equal value
        /// and raises SettingChanged, an event this stub lacks.
        /// </summary>
        public T Value { get => value; set { this.value = value; file.Save(); } }
        public override Type SettingType => typeof(T);
        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture);
        internal override string DefaultText => Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
    }
}
