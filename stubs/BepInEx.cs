// Stand-in for the mod loader (BepInEx): the plug-in attributes, the base class with its logger and
// its config file, and keyboard shortcuts. The host's part loads a plug-in as BepInEx does, by
// adding it to a GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public static class Paths
    {
        /// <summary>The folder that holds each plug-in's &lt;GUID&gt;.cfg; the host's part sets it.</summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Reads BepInEx's format: [Section] headers, Key = value lines, # comments.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> values = new();

        public ConfigFile(string configPath)
        {
            var section = string.Empty;
            foreach (var rawLine in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                var line = rawLine.Trim();
                var separator = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && separator > 0)
                {
                    values[(section, line.Substring(0, separator).Trim())] = line.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>The value set in the file, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!values.TryGetValue((section, key), out var text))
            {
                return new ConfigEntry<T> { Value = defaultValue };
            }
            object value = typeof(T) == typeof(KeyboardShortcut)
                ? KeyboardShortcut.Deserialize(text)
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T> { Value = (T)value };
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        public IEnumerable<KeyCode> Modifiers { get; }

        /// <summary>Key names joined by '+', the modifiers first and the main key last.</summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            var keys = str.Split('+').Select(name => (KeyCode)Enum.Parse(typeof(KeyCode), name.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys.Last(), keys.Take(keys.Length - 1).ToArray());
        }

        /// <summary>True in the frame in which the main key went down, with every modifier held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
