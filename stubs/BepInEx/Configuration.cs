// Stand-in for BepInEx's configuration (not the real one): only what Skald calls.
// A .cfg file in BepInEx's plain format: [Section] headers, each setting preceded by
// "## description", "# Setting type:" and "# Default value:" comments, then "Key = value".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public string ConfigFilePath { get; }

        /// <summary>Reads the file, if there is one; values in it win over defaults when bound.</summary>
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The setting, with the value the file holds for it (else the default); then saves.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntryBase known = _entries.Find(e => e.Section == section && e.Key == key);
            if (known != null) return (ConfigEntry<T>)known;

            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_read.TryGetValue((section, key), out string text))
            {
                // Values are parsed with Convert.ChangeType and a failure is dropped silently in
                // this stub, unlike BepInEx, which uses its own type converters and logs a warning
                // for a value it cannot parse.
                try { entry.SetQuietly((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch { } // unreadable: the default stays
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound setting, by section.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append("[" + group.Key + "]\n\n");
                foreach (ConfigEntryBase e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description))
                        foreach (string d in e.Description.Split('\n')) sb.Append("## " + d.TrimEnd('\r') + "\n");
                    sb.Append("# Setting type: " + e.SettingType.Name + "\n");
                    sb.Append("# Default value: " + Text(e.DefaultValue) + "\n");
                    sb.Append(e.Key + " = " + Text(e.BoxedValue) + "\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        static string Text(object value)
        {
            if (value is bool b) return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile _file;
        readonly T _default;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _default = _value = defaultValue;
        }

        /// <summary>Setting it saves the file.</summary>
        public T Value
        {
            get => _value;
            // This stub saves the file on every set, even when the value is unchanged, and raises
            // no SettingChanged event, unlike BepInEx, which ignores an equal value, clamps to any
            // acceptable range and signals the change before saving.
            set { _value = value; _file.Save(); }
        }

        internal void SetQuietly(T value) => _value = value;

        public override Type SettingType => typeof(T);
        public override object DefaultValue => _default;
        public override object BoxedValue => _value;
    }
}
