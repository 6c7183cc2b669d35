// Stand-in for BepInEx 5, the mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): the plug-in
// attribute, a BaseUnityPlugin that gives a plug-in its Logger and Config, a config file of
// "[Section]" and "Key = value" lines, and a log to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPluginAttribute : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPluginAttribute(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // BepInEx/config under the game's folder; the host may point it elsewhere.
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPluginAttribute>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        // What the user wrote, by "section\nkey".
        readonly Dictionary<string, string> written = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) written[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        /// <summary>
        /// Binding a section and key a second time adds a second entry here, so Save writes that
        /// key twice; BepInEx instead returns the entry already bound for the key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (written.TryGetValue(section + "\n" + key, out var text))
                try { entry.Load((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (FormatException) { }
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                    lines.AddRange(new[] { "", "## " + e.Description.Description, e.Key + " = " + e.Text });
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            this.file = file; Section = section; Key = key; Description = description;
            Load(defaultValue);
        }

        internal void Load(T v) { value = Clamp(v); }

        T Clamp(T v) { return Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v); }

        // A new value is clamped, saved and announced.
        public T Value
        {
            get { return value; }
            set
            {
                var v = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(v, this.value)) return;
                this.value = v;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text { get { return Convert.ToString(value, CultureInfo.InvariantCulture); } }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// A minimum not below the maximum is accepted here, where BepInEx throws an
        /// ArgumentException.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string source) { this.source = source; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }

        // As BepInEx's console shows it: "[Info   :  TrueSens] text".
        void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + source.PadLeft(10) + "] " + data); }
    }
}
