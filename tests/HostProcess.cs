// Test helper: the built host (Host.dll, beside the tests) run as a child process in its own folder,
// fed commands on standard input, for the jobs that need a server and a client or a new start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>The built host run as a child process in its own folder, fed commands on standard input.</summary>
    public sealed class HostProcess : IDisposable
    {
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly System.Text.StringBuilder _errors = new System.Text.StringBuilder();
        private int _mark;

        /// <summary>A free port on 127.0.0.1 for a server host.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public HostProcess(string arguments, string config, string folder = null)
        {
            folder ??= Path.Combine(Path.GetTempPath(), "vcm-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            if (config != null) File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "community.valheim.creativemenu.cfg"), config);
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            info.ArgumentList.Add("--dir");
            info.ArgumentList.Add(folder);
            foreach (string arg in arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries)) info.ArgumentList.Add(arg);
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_errors) _errors.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            Run("frame");
        }

        /// <summary>Runs commands (one a line) and returns what they print, up to a marker command.</summary>
        public string Run(string commands)
        {
            string mark = "mark" + ++_mark;
            _process.StandardInput.WriteLine(commands + "\n" + mark);
            var output = new List<string>();
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(30) && !_process.HasExited)
            {
                if (!_lines.TryTake(out string line, 100)) continue;
                if (line == "unknown command " + mark) return string.Join("\n", output);
                output.Add(line);
            }
            throw new TimeoutException("host: no answer to " + commands + ":\n" + string.Join("\n", output) + _errors);
        }

        /// <summary>Repeats commands until their output holds the text (or passes the check), at most 10 s.</summary>
        public string WaitFor(string commands, string text, Func<string, bool> check = null)
        {
            var clock = Stopwatch.StartNew();
            string output;
            while (!(check ?? (o => o.Contains(text)))(output = Run(commands)))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "waited for " + text + " after " + commands + ":\n" + output);
                Thread.Sleep(50);
            }
            return output;
        }

        public void Dispose()
        {
            try { _process.StandardInput.WriteLine("quit"); } catch (IOException) { }
            if (!_process.WaitForExit(5000)) _process.Kill(true);
            _process.Dispose();
        }
    }
}
