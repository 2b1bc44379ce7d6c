// Stand-in for BepInEx: the plug-in attributes, the base plug-in class, the game folder's paths
// and the chainloader that adds each plug-in to a new GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;
        public string DependencyGUID { get; }
    }

    public static class Paths
    {
        /// <summary>The game folder; BepInEx/config lies under it.</summary>
        public static string GameRootPath = Directory.GetCurrentDirectory();
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

        /// <summary>Finds the [BepInPlugin] types in the plug-in assemblies and adds each to a new GameObject.</summary>
        public static void Load(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes())
                         .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract
                                     && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                Debug.Log($"Loading [{meta.Name} {meta.Version}]");
                var go = new GameObject(meta.GUID);
                UnityEngine.Object.DontDestroyOnLoad(go);
                Plugins.Add((BaseUnityPlugin)go.AddComponent(type));
            }
        }
    }
}
