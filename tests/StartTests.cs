/*
 * Starts one in-process host session, runs 30 frames, then checks the plug-in's load line is
 * logged and no patch failure or error line is.
 */
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsAndRunsFrames()
        {
            using var world = new TestWorld();
            world.Session.Frames(30);

            Assert.Contains(world.Log, l => l.Contains("Creative Menu 2.0.5 chargé."));
            Assert.DoesNotContain(world.Log, l => l.Contains("Échec du patch") || l.StartsWith("[Error"));
        }
    }
}
