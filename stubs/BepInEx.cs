// Stand-in for the mod loader BepInEx: the plugin attribute, and the plugin base class with its
// logger and its config file, read and written with the ini-parser package.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub ignores Version. The BepInEx attribute keeps it as a Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile("BepInEx/config/" + info.GUID + ".cfg");
            Logger = new ManualLogSource { SourceName = info.Name };
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public class ManualLogSource
    {
        internal string SourceName;

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly FileIniDataParser _parser = new FileIniDataParser();
        private readonly IniData _data;
        private readonly string _path;

        public ConfigFile(string path)
        {
            _path = path;
            _data = File.Exists(path) ? _parser.ReadFile(path) : new IniData();
        }

        /// <summary>The value stored in the file; else adds the key with its default and saves.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            _data.Sections.AddSection(section);
            KeyData stored = _data[section].GetKeyData(key);
            if (stored != null)
                return new ConfigEntry<T> { Value = (T)Convert.ChangeType(stored.Value, typeof(T), CultureInfo.InvariantCulture) };

            KeyData added = new KeyData(key) { Value = Convert.ToString(defaultValue, CultureInfo.InvariantCulture) };
            added.Comments.Add(" " + description);
            _data[section].AddKey(added);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            _parser.WriteFile(_path, _data);
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    /// <summary>
    /// Setting Value here only changes the property. In BepInEx, setting it saves the file and
    /// raises SettingChanged.
    /// </summary>
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
