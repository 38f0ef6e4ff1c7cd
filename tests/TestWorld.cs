// Test helper: starts a host session in a fresh folder and ends it after the test.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimCreativeMenu.Tests
{
    /// <summary>A host session in its own temporary folder, as a player starts the game.</summary>
    public sealed class TestWorld : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "vcm-tests", Guid.NewGuid().ToString("N"));
        public readonly Session Session;
        private readonly int _logStart;

        public TestWorld(SessionOptions options = null)
        {
            options ??= new SessionOptions();
            options.Folder ??= Folder;
            lock (ManualLogSource.Lines) _logStart = ManualLogSource.Lines.Count;
            FreshStart();
            Session = new Session(options);
            Session.Start();
        }

        /// <summary>
        /// The plug-in's statics outlive a session inside one test run, as they never do in the game:
        /// the menu's kept state (page, tab, source, search, scroll, selection and options), the
        /// loaded user data and the hammer's effects start as in a newly started game (the user data
        /// reloads on first use).
        /// </summary>
        private static void FreshStart()
        {
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            var fields = new (string Name, object Value)[]
            {
                ("_page", 0), ("_tab", Category.All), ("_source", SourceFilter.All), ("_search", string.Empty), ("_scrollY", 0f),
                ("_selectedPrefab", null), ("_quantity", 1), ("_useMax", false), ("_quality", 1), ("_variant", 0), ("_level", 1), ("_tamed", false),
            };
            foreach (var (name, value) in fields)
            {
                FieldInfo field = typeof(CreativeMenuUI).GetField(name, statics);
                field.SetValue(null, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, value) : value);
            }
            typeof(UserData).GetField("_hotbar", statics).SetValue(null, null);
            // The Creative Hammer's clone is kept for the whole game; a new world here builds a new one.
            typeof(CreativeHammer).GetField("_effectsAdded", statics).SetValue(null, false);
            typeof(UserData).GetField("_saved", statics).SetValue(null, typeof(UserData).GetField("_version", statics).GetValue(null));
        }

        /// <summary>Runs a command and fails the test when the host did not understand it.</summary>
        public string Run(string command)
        {
            string output = Session.Run(command);
            Assert.False(output.StartsWith("error:") || output.StartsWith("unknown") || output.StartsWith("no UI object"), command + " -> " + output);
            return output;
        }

        /// <summary>The log lines written since this world started.</summary>
        public string[] Log
        {
            get { lock (ManualLogSource.Lines) return ManualLogSource.Lines.Skip(_logStart).ToArray(); }
        }

        public void Dispose()
        {
            Session.Stop();
        }
    }
}
