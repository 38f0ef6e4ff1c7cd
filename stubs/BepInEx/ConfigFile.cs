// Stand-in of BepInEx's configuration: entries are read from and written to the .cfg file in
// BepInEx's format ([Section], ## description, # Setting type, # Default value, Key = Value), and
// an acceptable range clamps each value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract partial class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue);
        }
    }

    public partial class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract partial class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; set; }
        public abstract Type SettingType { get; }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription(string.Empty);
            _value = Clamp(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = Clamp(value);
                _file.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public override Type SettingType => typeof(T);

        internal void Load(T value) { _value = Clamp(value); }

        private T Clamp(T value)
        {
            return Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }

    public partial class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _loaded = new Dictionary<string, string>();

        public string ConfigFilePath => _path;

        public ConfigFile(string path, BepInPlugin owner)
        {
            _path = path;
            _owner = owner;
            Reload();
        }

        /// <summary>Reads the file's values again; entries already bound take them.</summary>
        public void Reload()
        {
            _loaded.Clear();
            if (!File.Exists(_path)) return;
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _loaded[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            foreach (ConfigEntryBase entry in _entries)
            {
                if (_loaded.TryGetValue(entry.Section + "\n" + entry.Key, out string text) && TryRead(text, entry.SettingType, out object value))
                    entry.GetType().GetMethod("Load", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(entry, new[] { value });
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            foreach (ConfigEntryBase existing in _entries)
            {
                if (existing.Section == section && existing.Key == key) return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_loaded.TryGetValue(section + "\n" + key, out string text) && TryRead(text, typeof(T), out object value))
                entry.Load((T)value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section, in BepInEx's layout.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            sb.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
            sb.AppendLine("## Plugin GUID: " + _owner.GUID);
            var sections = new List<string>();
            foreach (ConfigEntryBase e in _entries) if (!sections.Contains(e.Section)) sections.Add(e.Section);
            sections.Sort(StringComparer.Ordinal);
            foreach (string section in sections)
            {
                sb.AppendLine();
                sb.AppendLine("[" + section + "]");
                foreach (ConfigEntryBase e in _entries)
                {
                    if (e.Section != section) continue;
                    sb.AppendLine();
                    if (!string.IsNullOrEmpty(e.Description.Description)) sb.AppendLine("## " + e.Description.Description.Replace("\n", "\n## "));
                    sb.AppendLine("# Setting type: " + e.SettingType.Name);
                    sb.AppendLine("# Default value: " + Write(e.DefaultValue));
                    if (e.Description.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    sb.AppendLine(e.Key + " = " + Write(e.BoxedValue));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }

        internal static string Write(object value)
        {
            if (value is bool b) return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(string)) value = text;
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
