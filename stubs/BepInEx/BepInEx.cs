// Stand-in for the BepInEx mod loader (BepInEx.dll), which cannot run here: the plug-in attribute,
// the plug-in base class with its settings file and log, the .cfg file that users edit, and a log
// that prints each line to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        // BepInEx/config under the game's folder; the host may point it elsewhere.
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }

        /// <summary>
        /// Setting Value here only stores it. In BepInEx it also raises SettingChanged and, with
        /// SaveOnConfigSet on by default, rewrites the file. In this stub a changed value reaches
        /// the .cfg only at the next Bind.
        /// </summary>
        public T Value { get; set; }
    }

    // The file keeps every setting as "Key = value" under its [Section]; a value that the user
    // wrote there is read back when the setting is bound.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<(string Section, Func<string> Lines)> _bound = new List<(string, Func<string>)>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            if (!File.Exists(_path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = _read.TryGetValue(section + "." + key, out string text) ? Parse<T>(text) : defaultValue;
            ConfigEntry<T> entry = new ConfigEntry<T>(value);
            _bound.Add((section, () => "## " + description + "\n# Default value: " + Show(defaultValue) + "\n" + key + " = " + Show(entry.Value) + "\n"));
            Save();
            return entry;
        }

        /// <summary>
        /// Text that fails to parse throws here and stops Bind. BepInEx instead logs a warning and
        /// keeps the default.
        /// </summary>
        private static T Parse<T>(string text) => typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        private static string Show(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var group in _bound.GroupBy(e => e.Section))
            {
                sb.Append("[" + group.Key + "]\n\n");
                foreach (var e in group) sb.Append(e.Lines()).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) { _source = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + _source + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + _source + "] " + data); }
    }
}
