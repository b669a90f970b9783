// Stand-in for BepInEx.Configuration: a .cfg file a user can edit, read on load and written on
// every bind and change, in BepInEx's layout (sections, "## description", "key = value").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public object DefaultValue { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; }
        protected ConfigFile ConfigFile { get; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal abstract void SetSerializedValue(string value);

        /// <summary>
        /// Booleans come out as "True" and "False" here, where BepInEx writes "true" and "false".
        /// </summary>
        internal static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description)
            : base(configFile, section, key, defaultValue, description)
        {
            _value = defaultValue;
        }

        public override Type SettingType => typeof(T);
        public override object BoxedValue => _value;

        public T Value
        {
            get => _value;
            set
            {
                // Unlike BepInEx, a change here raises no SettingChanged event and applies no
                // acceptable-value range; it only saves when SaveOnConfigSet is on.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnEntryChanged();
            }
        }

        internal override void SetSerializedValue(string value)
        {
            try
            {
                // Values are read with Convert.ChangeType or Enum.Parse rather than BepInEx's TOML
                // converters, so types those converters add, such as KeyboardShortcut, never parse
                // here.
                _value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), value.Trim(), true)
                    : (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                // A value the user mistyped keeps the default, as BepInEx does.
            }
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file whose keys are not bound yet; a later Bind picks them up.
        private readonly Dictionary<(string Section, string Key), string> _orphans = new Dictionary<(string Section, string Key), string>();
        private readonly BepInPlugin _owner;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            _owner = ownerMetadata;
            if (File.Exists(configPath))
                Reload();
            else if (saveOnInit)
                Save();
        }

        /// <summary>
        /// No check is made that T is a type the file can store, where BepInEx throws
        /// ArgumentException for a type it cannot convert.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            ConfigEntryBase existing = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null)
                return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_orphans.TryGetValue((section, key), out string raw))
            {
                entry.SetSerializedValue(raw);
                _orphans.Remove((section, key));
            }
            _entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            _orphans.Clear();
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                ConfigEntryBase entry = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
                if (entry != null)
                    entry.SetSerializedValue(value);
                else
                    _orphans[(section, key)] = value;
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null)
                sb.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}").AppendLine($"## Plugin GUID: {_owner.GUID}").AppendLine();

            var bySection = _entries.Select(e => (e.Section, e.Key, Line: (string)null, Entry: e))
                .Concat(_orphans.Select(o => (o.Key.Section, o.Key.Key, Line: o.Value, Entry: (ConfigEntryBase)null)))
                .GroupBy(e => e.Section)
                .OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var group in bySection)
            {
                sb.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var item in group)
                {
                    if (item.Entry == null)
                    {
                        // Kept so a key of a setting that is not bound in this run is not lost.
                        sb.AppendLine($"{item.Key} = {item.Line}").AppendLine();
                        continue;
                    }
                    if (!string.IsNullOrEmpty(item.Entry.Description))
                        sb.AppendLine("## " + item.Entry.Description.Replace("\n", "\n## "));
                    sb.AppendLine("# Setting type: " + item.Entry.SettingType.Name);
                    sb.AppendLine("# Default value: " + ConfigEntryBase.Serialize(item.Entry.DefaultValue));
                    sb.AppendLine($"{item.Key} = {ConfigEntryBase.Serialize(item.Entry.BoxedValue)}").AppendLine();
                }
            }

            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal void OnEntryChanged()
        {
            if (SaveOnConfigSet) Save();
        }
    }
}
