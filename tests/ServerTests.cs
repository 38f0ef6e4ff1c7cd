// Server jobs: admin-only sync between a dedicated server and a client, a version mismatch, a server
// without the plug-in. Each runs the built host (Host.dll) as two processes on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test starts a server and a client host process on one free port and drives them with
    /// text commands. Waits on the client's log keep later steps from running before the server's
    /// settings arrive.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// The client log line on receiving the server's settings; the tests append the reported
        /// version and admin flag.
        /// </summary>
        private const string Synced = "Configuration serveur reçue";
        /// <summary>
        /// One command per line: no-cost on, the Creative Hammer crafted and equipped, then the
        /// build-menu button that opens the menu.
        /// </summary>
        private const string OpenMenu = "cheat nocost\ncraft CreativeHammer\nequip CreativeHammer\nbutton BuildMenu";

        [Fact]
        public void AdminOnlyServerDeniesAClientUntilItIsAdmin()
        {
            int port = HostProcess.FreePort();
            // The second argument is configuration text for that host; here it turns admin-only
            // on.
            using var server = new HostProcess("--server " + port, "[Server]\nAdminOnly = true\n");
            using var client = new HostProcess("--connect " + port, "[Logs]\nMode = Full\n");
            // Waiting for the sync line first means the menu is tried under the server's settings.
            client.WaitFor("log 200", Synced + " : version 2.0.5, admin seulement = True");

            client.Run(OpenMenu);
            // English() is used because the hosts show the built-in English text whatever language
            // this process has loaded.
            Assert.Contains(English("no_access_admin"), client.Run("messages"));
            Assert.DoesNotContain("Creative Menu", client.Run("ui"));

            // Made admin by the server, the client may open the menu; taken off the list, it loses it.
            server.Run("admin client on");
            client.WaitFor("button BuildMenu\nui", "[Label] Creative Menu");
            server.Run("admin client off");
            // The predicate form waits until the ui dump no longer lists the menu label, so the
            // server's revoke has reached the client.
            client.WaitFor("frame\nui", "", ui => !ui.Contains("[Label] Creative Menu"));
            client.Run("wait 6\nbutton BuildMenu");
            Assert.Contains(English("no_access_admin"), client.Run("messages"));
        }

        [Fact]
        public void OpenServerLetsTheClientInAndAnotherVersionWarnsButStillApplies()
        {
            int port = HostProcess.FreePort();
            using var server = new HostProcess("--server " + port, null);
            using var client = new HostProcess("--connect " + port, "[Logs]\nMode = Full\n");
            client.WaitFor("log 200", Synced + " : version 2.0.5, admin seulement = False");

            client.Run(OpenMenu);
            Assert.Contains("[Label] Creative Menu", client.Run("ui"));
            // Both sides run 2.0.5, so no mismatch warning is shown.
            Assert.DoesNotContain(string.Format(English("version_mismatch"), "2.0.5", "2.0.5"), client.Run("messages"));

            // A hand-made settings message: "9.9.9;1" reaches the client as version 9.9.9 with
            // admin-only True, so the second field's 1 means on.
            server.Run("rpc CreativeMenu_Config 9.9.9;1");
            client.WaitFor("log 200", Synced + " : version 9.9.9, admin seulement = True");
            Assert.Contains(string.Format(English("version_mismatch"), "9.9.9", "2.0.5"), client.Run("messages"));
            // The mismatch only warns: the admin-only setting still applies, and the menu stays
            // shut.
            Assert.DoesNotContain("[Label] Creative Menu", client.Run("ui"));
            client.Run("button BuildMenu");
            Assert.Contains(English("no_access_admin"), client.Run("messages"));
        }

        [Fact]
        public void ServerWithoutThePluginIsReportedOnceAfterFifteenSeconds()
        {
            int port = HostProcess.FreePort();
            // This server runs without the plug-in, so it never answers the client.
            using var server = new HostProcess("--server " + port + " --no-plugin", null);
            using var client = new HostProcess("--connect " + port, null);
            const string warning = "Le serveur n'a pas répondu";

            // Absent at 10 seconds and present by 16, so the report falls between, at about
            // fifteen seconds.
            client.Run("wait 10");
            Assert.DoesNotContain(warning, client.Run("log 200"));
            client.Run("wait 6");
            Assert.Contains(English("server_no_mod"), client.Run("messages"));
            client.Run("wait 20");
            // Twenty seconds on, the warning is still logged only once.
            Assert.Equal(1, Count(client.Run("log 200"), warning));
            Assert.Contains("[Warning", client.Run("log 200").Split('\n').First(l => l.Contains(warning)));
        }

        /// <summary>The built-in English text (what the hosts show), whatever language an earlier test left.</summary>
        private static string English(string key)
        {
            // Reads the private static English table by reflection, so the text does not depend on
            // the language an earlier test selected.
            var table = (Dictionary<string, string>)typeof(Lang).GetField("English", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            return table[key];
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            // Counts ordinal matches, each search resuming after the previous match: "aaaa" with
            // "aa" counts 2, not 3.
            for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal)) count++;
            return count;
        }
    }
}
