// Stand-in for BepInEx (not the real loader): only what Skald and the example call.
// The plug-in base class, its two attributes, and the config folder the host sets.
using System;
using System.IO;
using System.Reflection;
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

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string guid, DependencyFlags flags)
        {
            DependencyGUID = guid;
            Flags = flags;
        }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config of the game folder; set by the host before plug-ins are created.</summary>
        public static string ConfigPath { get; set; }
    }

    /// <summary>
    /// A plug-in: a MonoBehaviour whose Logger and Config come from its [BepInPlugin] attribute,
    /// made on first use (so they are ready when Awake runs).
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        ManualLogSource _logger;
        ConfigFile _config;

        BepInPlugin Info => GetType().GetCustomAttribute<BepInPlugin>();

        protected ManualLogSource Logger => _logger ??= new ManualLogSource(Info.Name);

        public ConfigFile Config => _config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"));
    }
}
