// Stand-in for the BepInEx 5 mod loader: the plugin attribute, the base plugin with its logger and
// config file, and the chainloader that loads plugins onto its manager object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    /// <summary>
    /// Settable here and null until the host part sets it; in BepInEx the loader sets it.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The folder of the plugins' config files; the host part sets it before loading.
        /// </summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        public static GameObject ManagerObject { get; private set; }
        public static Dictionary<string, PluginInfo> PluginInfos { get; private set; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// The host part hands in the plugin assemblies that the loader would find in its plugins
        /// folder. Every plugin's info is registered before any plugin component is added.
        /// </summary>
        public static void Start(params Assembly[] pluginAssemblies)
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            PluginInfos = new Dictionary<string, PluginInfo>();
            var pluginTypes = pluginAssemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToList();
            foreach (Type type in pluginTypes)
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
            }
            // Added in assembly and type order with no dependency sorting; a repeated GUID keeps
            // the last metadata yet adds every type, whereas BepInEx sorts by BepInDependency and
            // skips duplicates.
            foreach (Type type in pluginTypes)
            {
                PluginInfo info = PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID];
                log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, where BepInEx hands log events to its registered
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here neither saves nor raises an event; in BepInEx it raises
        /// SettingChanged and saves when SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }

        internal override string Text => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A file of "[Section]" headers and "Key = value" lines. Bind takes the value that the file
    /// holds, else the default, and writes the file; Save writes the current values.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('='))
                    stored[section + "." + line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription, Value = defaultValue };
            if (stored.TryGetValue(section + "." + key, out string text))
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var entry in group)
                {
                    lines.Add("");
                    lines.Add("## " + entry.Description?.Description);
                    lines.Add($"{entry.Key} = {entry.Text}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
