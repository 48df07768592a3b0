// Stand-in for BepInEx's config file: entries bound to <config>/<GUID>.cfg, read back from it when a
// value is already saved there, and saved again whenever one changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        /// <summary>
        /// saveOnInit is ignored here, so nothing is written until the first Bind; BepInEx writes a
        /// missing file at once when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry here; BepInEx returns the one
        /// already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_saved.TryGetValue(section + "\n" + key, out var text)) entry.SetSerializedValue(text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only description and value lines are written, without the header and the setting-type
        /// and default-value lines BepInEx adds.
        /// </summary>
        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var lines = new List<string>();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                    lines.AddRange(new[] { "", "## " + e.Description.Description, e.Key + " = " + e.GetSerializedValue() });
                lines.Add("");
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags are dropped here; BepInEx keeps them in Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description)
        {
            _value = Clamp(defaultValue);
        }

        public T Value
        {
            get => _value;
            // Each set saves the file, even when the value is unchanged, and raises no
            // SettingChanged event as BepInEx does.
            set
            {
                _value = Clamp(value);
                ConfigFile.Save();
            }
        }

        private T Clamp(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

        public override string GetSerializedValue() =>
            _value is bool b ? (b ? "true" : "false") : _value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : _value.ToString();

        // Text that can't be read as the entry's type leaves the value as it was.
        public override void SetSerializedValue(string value)
        {
            // A failed parse is swallowed without the warning BepInEx logs.
            try
            {
                var type = typeof(T);
                _value = Clamp((T)(type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                    : type.IsEnum ? Enum.Parse(type, value, true)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture)));
            }
            catch (Exception) { }
        }
    }

    public struct KeyboardShortcut
    {
        // The main key first, then its modifiers.
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _keys = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public KeyCode MainKey => _keys != null && _keys.Length > 0 ? _keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        // Pressed this frame, with its modifiers held.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && Modifiers.All(Input.GetKey);

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString() => string.Join(" + ", _keys ?? new KeyCode[0]);
    }
}
