// Test helper: starts a host session in a fresh folder and ends it after the test.
using System;
using System.IO;
using System.Linq;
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
            Session = new Session(options);
            Session.Start();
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
