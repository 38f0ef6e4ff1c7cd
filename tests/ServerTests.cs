// Server jobs: admin-only sync between a dedicated server and a client, a version mismatch, a server
// without the plug-in. Each runs the built host (Host.dll) as two processes on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    public class ServerTests
    {
        private const string Synced = "Configuration serveur reçue";
        private const string OpenMenu = "cheat nocost\ncraft CreativeHammer\nequip CreativeHammer\nbutton BuildMenu";

        [Fact]
        public void AdminOnlyServerDeniesAClientUntilItIsAdmin()
        {
            int port = FreePort();
            using var server = new HostProcess("--server " + port, "[Server]\nAdminOnly = true\n");
            using var client = new HostProcess("--connect " + port, "[Logs]\nMode = Full\n");
            client.WaitFor("log 200", Synced + " : version 2.0.5, admin seulement = True");

            client.Run(OpenMenu);
            Assert.Contains(Lang.Get("no_access_admin"), client.Run("messages"));
            Assert.DoesNotContain("Creative Menu", client.Run("ui"));

            // Made admin by the server, the client may open the menu; taken off the list, it loses it.
            server.Run("admin client on");
            client.WaitFor("button BuildMenu\nui", "[Label] Creative Menu");
            server.Run("admin client off");
            client.WaitFor("frame\nui", "", ui => !ui.Contains("[Label] Creative Menu"));
            client.Run("wait 6\nbutton BuildMenu");
            Assert.Contains(Lang.Get("no_access_admin"), client.Run("messages"));
        }

        [Fact]
        public void OpenServerLetsTheClientInAndAnotherVersionWarnsButStillApplies()
        {
            int port = FreePort();
            using var server = new HostProcess("--server " + port, null);
            using var client = new HostProcess("--connect " + port, "[Logs]\nMode = Full\n");
            client.WaitFor("log 200", Synced + " : version 2.0.5, admin seulement = False");

            client.Run(OpenMenu);
            Assert.Contains("[Label] Creative Menu", client.Run("ui"));
            Assert.DoesNotContain(string.Format(Lang.Get("version_mismatch"), "2.0.5", "2.0.5"), client.Run("messages"));

            server.Run("rpc CreativeMenu_Config 9.9.9;1");
            client.WaitFor("log 200", Synced + " : version 9.9.9, admin seulement = True");
            Assert.Contains(string.Format(Lang.Get("version_mismatch"), "9.9.9", "2.0.5"), client.Run("messages"));
            Assert.DoesNotContain("[Label] Creative Menu", client.Run("ui"));
            client.Run("button BuildMenu");
            Assert.Contains(Lang.Get("no_access_admin"), client.Run("messages"));
        }

        [Fact]
        public void ServerWithoutThePluginIsReportedOnceAfterFifteenSeconds()
        {
            int port = FreePort();
            using var server = new HostProcess("--server " + port + " --no-plugin", null);
            using var client = new HostProcess("--connect " + port, null);
            const string warning = "Le serveur n'a pas répondu";

            client.Run("wait 10");
            Assert.DoesNotContain(warning, client.Run("log 200"));
            client.Run("wait 6");
            Assert.Contains(Lang.Get("server_no_mod"), client.Run("messages"));
            client.Run("wait 20");
            Assert.Equal(1, Count(client.Run("log 200"), warning));
            Assert.Contains("[Warning", client.Run("log 200").Split('\n').First(l => l.Contains(warning)));
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal)) count++;
            return count;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The built host run as a child process in its own folder, fed commands on standard input.</summary>
        private sealed class HostProcess : IDisposable
        {
            private readonly Process _process;
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
            private readonly System.Text.StringBuilder _errors = new System.Text.StringBuilder();
            private int _mark;

            public HostProcess(string arguments, string config)
            {
                string folder = Path.Combine(Path.GetTempPath(), "vcm-tests", Guid.NewGuid().ToString("N"));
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
                foreach (string arg in arguments.Split(' ')) info.ArgumentList.Add(arg);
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
}
