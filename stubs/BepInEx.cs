// Stand-in for BepInEx 6 (IL2CPP), the mod loader that hosts the plug-in: the plug-in attributes, the
// plug-in base class, its console log, and its config file, which reads and writes a real .cfg file.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        /// <summary>
        /// The arguments are dropped in this stub, while BepInEx keeps them as DependencyGUID and
        /// Flags.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info :{SourceName}] {data}");

        public void LogDebug(object data) => Console.WriteLine($"[Debug:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, string description)
        {
            ConfigFile = configFile;
            Definition = definition;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; }

        internal abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, string description)
            : base(configFile, definition, description) => _value = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue => _value;

        internal override void SetSerializedValue(string value) =>
            _value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }

    /// <summary>
    /// The settings of one plug-in, kept as "Key = value" lines under "[Section]" headers. Values the
    /// file holds when it is opened are taken by the entries bound later.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string, string), string> _fileValues = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
                return;

            var section = "";
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var eq and > 0)
                    _fileValues[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public string ConfigFilePath { get; }
        /// <summary>
        /// SaveOnConfigSet starts false in this stub, so binding or changing a setting writes
        /// nothing unless it is set. In BepInEx it starts true, and both save the file.
        /// </summary>
        public bool SaveOnConfigSet { get; set; }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out var bound))
                return (ConfigEntry<T>)bound;

            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
            if (_fileValues.TryGetValue((section, key), out var text))
                entry.SetSerializedValue(text);

            _entries.Add((section, key), entry);
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet)
                Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.Values.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var e in section)
                {
                    text.AppendLine("## " + e.Description.Replace("\n", "\n## "));
                    text.AppendLine($"{e.Definition.Key} = {Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)}").AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
