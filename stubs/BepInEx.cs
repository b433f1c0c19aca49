// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class with its logger, and the paths
// that the host sets. The host's part (example/) finds and adds the plugin as the loader would.
using System;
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

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }

    public class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine("[Info] " + data);
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }
}

// The plugin imports this namespace and uses nothing from it; the one type keeps the namespace.
namespace BepInEx.Configuration
{
    public class ConfigFile
    {
    }
}
