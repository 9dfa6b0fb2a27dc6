// Stand-in for the BepInEx mod loader (BepInEx.dll): the plugin base class and attributes, the
// config folder, config files bound to typed entries, log sources, and the UnpatchSelf extension
// that BepInEx's Harmony has. Not BepInEx's code; written from what the plugins call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public static class Paths
    {
        /// <summary>The game folder's BepInEx/config; the host sets it at start.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public BepInPlugin Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Info = GetType().GetCustomAttribute<BepInPlugin>();
            if (Info == null) throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");
            Logger = new ManualLogSource(Info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public class ManualLogSource
    {
        private static readonly object Gate = new object();
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// This stub writes straight to the console under one shared lock, unlike BepInEx, which
        /// passes each entry to its registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            lock (Gate) Console.WriteLine("[" + level.ToString().PadRight(7) + ":" + SourceName + "] " + data);
        }

        public void LogError(object data) { Log(LogLevel.Error, data); }
        public void LogWarning(object data) { Log(LogLevel.Warning, data); }
        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A .cfg file of "[Section]" headers and "Key = Value" lines. Values in the file are read at
    /// Bind; the whole file is written back after each Bind and each change of a value.
    /// </summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file that no entry has claimed yet; they are written back as they are.
        private readonly Dictionary<(string, string), string> _orphans = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            SaveOnConfigSet = true;
            Reload();
            if (saveOnInit && !File.Exists(configPath)) Save();
        }

        public void Reload()
        {
            _orphans.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                ConfigEntryBase bound = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
                if (bound != null) bound.SetSerializedValue(value);
                else _orphans[(section, key)] = value;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            ConfigEntryBase existing = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            string stored;
            if (_orphans.TryGetValue((section, key), out stored))
            {
                _orphans.Remove((section, key));
                entry.SetSerializedValue(stored);
            }
            _entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            var sections = _entries.Select(e => e.Section).Concat(_orphans.Keys.Select(k => k.Item1)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase e in _entries.Where(e => e.Section == section))
                {
                    if (!string.IsNullOrEmpty(e.Description)) sb.Append("## ").Append(e.Description.Replace("\n", "\n## ")).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(ConfigEntryBase.Serialize(e.DefaultValue)).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
                foreach (var kv in _orphans.Where(o => o.Key.Item1 == section))
                    sb.Append(kv.Key.Item2).Append(" = ").Append(kv.Value).Append("\n\n");
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public string GetSerializedValue() { return Serialize(BoxedValue); }

        /// <summary>A value in the file that can't be read as the setting's type is ignored.</summary>
        public void SetSerializedValue(string value)
        {
            // A value that fails to parse is dropped silently in this stub, whereas BepInEx also
            // logs a warning.
            try
            {
                object parsed;
                if (SettingType == typeof(string)) parsed = value;
                else if (SettingType.IsEnum) parsed = Enum.Parse(SettingType, value, true);
                else parsed = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value);
                BoxedValue = parsed;
            }
            catch (Exception) { }
        }

        internal static string Serialize(object value)
        {
            if (value == null) return "";
            if (value is bool b) return b ? "true" : "false";
            if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        private readonly T _default;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description)
        {
            _default = defaultValue;
            _value = defaultValue;
        }

        public override Type SettingType { get { return typeof(T); } }
        public override object DefaultValue { get { return _default; } }
        public override object BoxedValue { get { return _value; } set { Value = (T)value; } }

        public T Value
        {
            get { return _value; }
            // In this stub a change only saves the file. BepInEx also clamps the value to any
            // acceptable-value range and raises SettingChanged.
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
    }
}

namespace HarmonyLib
{
    /// <summary>BepInEx's Harmony has UnpatchSelf; Lib.Harmony names it UnpatchAll(id).</summary>
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
