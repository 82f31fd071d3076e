/*
 * Plugin loader stand-in (BepInEx): the plugin base class with its logger, the two attributes,
 * the plugins folder, and the loader that loads each DLL in that folder and adds each
 * [BepInPlugin] class to one GameObject kept across scene loads.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        /// <summary>Host: the folder the loader reads plugins from.</summary>
        public static string PluginPath { get; set; }
    }

    public class ManualLogSource
    {
        readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        public void LogInfo(object data) => UnityEngine.Debug.Log($"[Info   :{sourceName,10}] {data}");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }
    }

    public static class PluginLoader
    {
        /// <summary>Host: loads every plugin in Paths.PluginPath onto one kept GameObject and returns it.</summary>
        public static GameObject LoadAll()
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                {
                    if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                        manager.AddComponent(type);
                }
            }
            return manager;
        }
    }
}
