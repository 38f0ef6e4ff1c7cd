// Stand-in of BepInEx's plug-in base, BepInPlugin attribute and Paths: the plug-in's Config file
// and Logger are set up from its BepInPlugin attribute when the component is created, and Unity's
// own log is written to BepInEx's log.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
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

    /// <summary>BepInEx's folders, under the working folder's BepInEx/.</summary>
    public static partial class Paths
    {
        public static string BepInExRootPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        /// <summary>Unity's own log (engine messages, uncaught exceptions) goes to BepInEx's log too.</summary>
        static BaseUnityPlugin()
        {
            var unityLog = new ManualLogSource("Unity Log");
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Warning) unityLog.LogWarning(condition);
                else if (type == LogType.Log) unityLog.LogInfo(condition);
                else unityLog.LogError(condition + "\n" + stackTrace);
            };
        }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }
    }
}
