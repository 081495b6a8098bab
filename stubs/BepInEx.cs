/*
 * Stand-in for the mod loader: the plug-in attributes, the plug-in base class with its logger and
 * config file, the loader's folders, a config file that reads and writes plain [section] and
 * key = value lines, and a logger that writes to the console. Whoever plays the loader sets Paths.
 */
using System;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }

        public BepInProcess(string processName)
        {
            ProcessName = processName;
        }
    }

    // The loader's folders.
    public static class Paths
    {
        public static string ConfigPath { get; set; }
        public static string PluginPath { get; set; }
    }

    // A plug-in: its logger is named after the plug-in and its config file after the GUID.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        public ConfigFile(string configFilePath)
        {
            ConfigFilePath = configFilePath;
        }

        // The value under [section] in the file, or the default, which is then written to the
        // file with its description as a comment.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text = Find(section, key);
            if (text != null)
                return new ConfigEntry<T> { Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) };

            string value = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            File.AppendAllText(ConfigFilePath, $"[{section}]\n## {description}\n{key} = {value}\n\n");
            return new ConfigEntry<T> { Value = defaultValue };
        }

        private string Find(string section, string key)
        {
            if (!File.Exists(ConfigFilePath)) return null;
            string open = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int sep = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    open = line.Substring(1, line.Length - 2).Trim();
                else if (open == section && sep > 0 && line.Substring(0, sep).Trim() == key)
                    return line.Substring(sep + 1).Trim();
            }
            return null;
        }
    }
}

namespace BepInEx.Logging
{
    // Writes each line to the console as [level:source] message.
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        }
    }
}
