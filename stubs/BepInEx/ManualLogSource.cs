// Stand-in of BepInEx's logging: each line goes to the console and to BepInEx/LogOutput.log, in
// BepInEx's "[Level  :Source] message" form; Lines keeps them for the host and the tests.
using System;
using System.Collections.Generic;
using System.IO;

namespace BepInEx.Logging
{
    public partial class ManualLogSource
    {
        /// <summary>Every line written by any source since the start, oldest first.</summary>
        public static readonly List<string> Lines = new List<string>();

        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Write("Info   ", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error  ", data); }

        private void Write(string level, object data)
        {
            string line = "[" + level + ":" + SourceName + "] " + data;
            lock (Lines) Lines.Add(line);
            System.Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
    }
}
