// The host side of every test: a fresh stand-in level, the suite loaded through the loader the
// way the start loads it, and afterwards the world emptied, the settings put back and the
// suite's patches removed with its object.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Configgy;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelleZa.Tests
{
    public abstract class SuiteTest : IDisposable
    {
        static readonly string pluginDir = PreparePlugins();
        protected readonly Level Level;
        protected readonly GameObject Manager;

        protected SuiteTest(string scene = "Level 0-1")
        {
            GameTrace.Calls.Clear();
            UnityEngine.Debug.History.Clear();
            Paths.PluginPath = pluginDir;
            Level = LevelBuilder.Build(scene);
            Manager = PluginLoader.LoadAll();
        }

        static string PreparePlugins()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");
            Directory.CreateDirectory(dir);
            File.Copy(typeof(TelleZaPlugin).Assembly.Location, Path.Combine(dir, "TelleZa.dll"), true);
            File.Copy(Data("ShotgunAmmo.png"), Path.Combine(dir, "ShotgunAmmo.png"), true);
            return dir;
        }

        protected static string PluginDir => pluginDir;
        protected static string Data(string file) => Path.Combine(AppContext.BaseDirectory, "data", file);
        protected static ConfigBuilder Config => ConfigBuilder.Find("com.caltario.modsuite");
        protected static void Set<T>(string section, string name, T value) => ((ConfigValueElement<T>)Config[section, name]).SetValue(value);
        protected static void Press(string section, string name) => ((ConfigButton)Config[section, name]).Press();
        protected static int Calls(string method) => GameTrace.Calls.Count(c => c == method);

        protected static T Find<T>(string name) where T : Component =>
            ((T[])UnityEngine.Object.FindObjectsOfType(typeof(T))).FirstOrDefault(c => c.name == name);

        /// <summary>The screen listing's line for the element, trimmed, or null when it isn't shown.</summary>
        protected static string Shown(string element) => Engine.ScreenListing().Split('\n')
            .Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(element + " "));

        public virtual void Dispose()
        {
            foreach (ConfigElement e in Config.Elements) e.ResetValue();
            Engine.Clear();
            foreach (KeyCode key in Enum.GetValues<KeyCode>()) Input.Release(key);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // Lets any time window that the test opened run out before the next test.
            Engine.Run(1f);
        }
    }
}
