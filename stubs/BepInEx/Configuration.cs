// Stand-in for BepInEx's configuration: a config file of [Section], "# description" and
// "Key = value" lines, read when the plug-in starts and written with every bound entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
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

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file) => _file = file;

        public T Value
        {
            get => _value;
            // Unlike BepInEx, this setter neither skips an unchanged value nor raises
            // SettingChanged, and it always saves, whatever SaveOnConfigSet would say.
            set
            {
                Load(value);
                _file.Save();
            }
        }

        internal void Load(T value) => _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        internal override string Text => ConfigFile.Write(_value);
    }

    public class ConfigFile
    {
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>
        /// saveOnInit is ignored here, whereas BepInEx saves at once when the file is missing; in
        /// this stub the file first appears at the first Bind.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding one section and key twice adds a second entry here, written twice by Save;
            // BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(this) { Section = section, Key = key, Description = configDescription };
            T value = defaultValue;
            if (_saved.TryGetValue(section + "\n" + key, out string text))
            {
                try { value = (T)Read(text, typeof(T)); }
                catch (Exception) { Debug.LogWarning($"Config value '{text}' of {key} is not valid; using the default."); }
            }
            entry.Load(value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(group.Key).Append("]\n");
                foreach (var e in group)
                    sb.Append("\n# ").Append(e.Description.Description).Append('\n').Append(e.Key).Append(" = ").Append(e.Text).Append('\n');
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Write(object value) => value switch
        {
            float f => f.ToString(CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            _ => value?.ToString() ?? "",
        };

        private static object Read(string text, Type type)
        {
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            return text;
        }
    }

    /// <summary>A key with modifiers, saved as text such as "Z + LeftAlt".</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _keys = new[] { mainKey }.Concat(modifiers ?? new KeyCode[0]).ToArray();
        }

        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyCode MainKey => _keys == null ? KeyCode.None : _keys[0];
        public IEnumerable<KeyCode> Modifiers => _keys == null ? new KeyCode[0] : _keys.Skip(1);

        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && Modifiers.All(Input.GetKey);
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => MainKey == KeyCode.None ? "None" : string.Join(" + ", _keys);

        /// <summary>
        /// An unknown key name makes Enum.Parse throw here, where BepInEx logs and returns Empty.
        /// </summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
