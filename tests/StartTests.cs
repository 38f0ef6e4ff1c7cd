using System.IO;
using System.Linq;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsWritesItsFilesAndRunsFrames()
        {
            using var world = new TestWorld();
            world.Session.Frames(30);

            Assert.Contains(world.Log, l => l.Contains("Creative Menu 2.0.5 chargé."));
            Assert.DoesNotContain(world.Log, l => l.Contains("Échec du patch") || l.StartsWith("[Error"));
            string cfg = File.ReadAllText(Path.Combine(world.Folder, "BepInEx", "config", "community.valheim.creativemenu.cfg"));
            foreach (string line in new[] { "WindowScale = 1", "ShowStatus = true", "Undo = Z", "Redo = Y", "FreeCameraExit = Backspace",
                "MaxSpawnCount = 20", "HistorySize = 50", "HideDecorParticles = true", "Effects = true", "EffectsSource = SledgeDemolisher",
                "Mode = Light", "AdminOnly = false" })
            {
                Assert.Contains(line, cfg);
            }
            string languages = Path.Combine(world.Folder, "BepInEx", "config", "ValheimCreativeMenu", "Languages");
            Assert.True(File.Exists(Path.Combine(languages, "English.txt")));
            Assert.True(File.Exists(Path.Combine(languages, "French.txt")));
        }
    }
}
