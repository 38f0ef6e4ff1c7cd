// Tests of the World page and WorldActions: weather, time and wind for the player; kill, tame,
// clean, bosses and raids done by the server; the refusal of a client who is not admin.
using Host;
using UnityEngine;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test makes its own TestWorld through OpenWorldPage and holds it in a using declaration,
    /// so that world is disposed when the test method ends.
    /// </summary>
    public class WorldTests
    {
        /// <summary>Opens the creative menu from the hammer and shows its World page.</summary>
        private static TestWorld OpenWorldPage(SessionOptions options = null)
        {
            // The options are handed to TestWorld; the admin test passes a ConnectPort so this
            // session joins the server process it started.
            var world = new TestWorld(options);
            // The order matters: nocost lets the hammer be crafted, it must exist before it can be
            // equipped, and the build menu must be open before its World tab can be clicked.
            foreach (string command in new[] { "cheat nocost", "craft CreativeHammer", "equip CreativeHammer", "button BuildMenu", "click World" })
            {
                world.Run(command);
            }
            return world;
        }

        [Fact]
        public void WeatherRowForcesThatEnvironmentAndAutomaticClearsIt()
        {
            using var world = OpenWorldPage();
            world.Run("click Rain");
            // Five frames pass before the current environment is read, since the assertion expects
            // the forced Rain to be in effect by then.
            world.Run("frame 5");
            Assert.Equal("Rain", EnvMan.instance.m_debugEnv);
            Assert.Equal("Rain", EnvMan.instance.GetCurrentEnvironment().m_name);

            // The Automatic row is found by its localized label, so this click follows the
            // language table rather than a fixed string.
            world.Run("click " + Lang.Get("weather_auto"));
            Assert.True(string.IsNullOrEmpty(EnvMan.instance.m_debugEnv));
        }

        [Fact]
        public void FixedTimeHoldsTheChosenHourAndRunsAgainWhenOff()
        {
            using var world = OpenWorldPage();
            world.Run("click TimeLockedSwitch");
            world.Run("slide Hour 18");
            world.Run("wait 1");
            // Hour 18 of a 24-hour day gives 18 / 24 = 0.75 of the day, compared to three decimal
            // places, and the label shows the same hour as 18:00.
            Assert.Equal(0.75f, EnvMan.instance.GetDayFraction(), 3);
            Assert.Contains("[HourValue] 18:00", world.Run("ui"));

            world.Run("click TimeLockedSwitch");
            // The fraction is read right after unlocking and compared after a one-second wait; a
            // larger value shows that time runs again.
            float before = EnvMan.instance.GetDayFraction();
            world.Run("wait 1");
            Assert.False(EnvMan.instance.m_debugTimeOfDay);
            Assert.True(EnvMan.instance.GetDayFraction() > before);
        }

        [Fact]
        public void ForcedWindTakesTheSlidersAndGivesTheGamesWindBack()
        {
            using var world = OpenWorldPage();
            world.Run("click WindForcedSwitch");
            world.Run("slide WindDirection 90");
            world.Run("slide WindForce 80");
            world.Run("wait 1");
            Assert.True(EnvMan.instance.IsWindForced());
            Assert.Equal(90f, EnvMan.instance.GetWindAngle(), 3);
            // Slider value 80 comes back as intensity 0.8 (80 / 100), while direction 90 comes
            // back as the wind angle unchanged.
            Assert.Equal(0.8f, EnvMan.instance.GetWindIntensity(), 3);

            world.Run("click WindForcedSwitch");
            Assert.False(EnvMan.instance.IsWindForced());
        }

        [Fact]
        public void TameCleanAndKillActWithinTheRadiusOnlyAndShowTheirCounts()
        {
            using var world = OpenWorldPage();
            // Measured from the origin, the boar at 5,0,5 is about 7.1 away, the Neck 8 and the
            // wood at 3,0,3 about 4.2, all inside radius 20; the boar and stone at 25,0,0 lie
            // outside it.
            world.Run("spawn Boar 5 0 5");
            world.Run("spawn Neck 0 0 -8");
            world.Run("spawn Boar 25 0 0");
            world.Run("spawn Wood 3 0 3");
            world.Run("spawn Stone 25 0 0");
            // Decor placed with the hammer lies within the radius but is not a drop.
            CreativeDecor.Spawn(world.Session.Scene.GetPrefab("Wood"), new Vector3(-3f, 0f, 2f), Quaternion.identity);
            world.Run("slide Radius 20");

            // The expected tamed count is 1: the near boar becomes tame, the far boar stays wild,
            // and the Neck inside the radius is not counted.
            world.Run("click Tame");
            Assert.Contains(string.Format(Lang.Get("tamed_count"), 1), world.Run("messages"));
            Assert.Contains("Boar(Clone) at 5 0 5 scale 1 level 1 health 10 tamed", world.Run("objects Boar"));
            Assert.DoesNotContain("25 0 0 scale 1 level 1 health 10 tamed", world.Run("objects Boar"));
            // A creature already tame is not counted again.
            world.Run("click Tame");
            Assert.Contains(string.Format(Lang.Get("tamed_count"), 0), world.Run("messages"));

            // Only the near Wood drop is removed, giving a count of 1; the hammer-placed Wood and
            // the Stone outside the radius both remain.
            world.Run("click Clean");
            Assert.Contains(string.Format(Lang.Get("drops_removed"), 1), world.Run("messages"));
            Assert.DoesNotContain("Wood(Clone) at 3 0 3", world.Run("objects Wood"));
            Assert.Contains("Wood(Clone) at -3 0 2", world.Run("objects Wood"));
            Assert.Contains("Stone(Clone) at 25 0 0", world.Run("objects Stone"));

            // Kill counts 2, the near boar and the Neck; three frames pass before objects are
            // listed, and the player inside the radius must stay alive.
            world.Run("click Kill");
            world.Run("frame 3");
            Assert.Contains(string.Format(Lang.Get("killed"), 2), world.Run("messages"));
            string objects = world.Run("objects");
            Assert.DoesNotContain("Boar(Clone) at 5 0 5", objects);
            Assert.DoesNotContain("Neck(Clone)", objects);
            Assert.Contains("Boar(Clone) at 25 0 0", objects);
            Assert.False(world.Session.Player.IsDead());
        }

        [Fact]
        public void BossSwitchSetsAndRemovesTheDefeatKeyAndShowsTheWorldsKeys()
        {
            using var world = OpenWorldPage();
            // The first switch in the Bosses card sets defeated_bonemass, and a second click
            // clears it again.
            world.Run("click Bosses/Switch");
            Assert.True(ZoneSystem.instance.GetGlobalKey("defeated_bonemass"));
            world.Run("click Bosses/Switch");
            Assert.False(ZoneSystem.instance.GetGlobalKey("defeated_bonemass"));

            // A key set elsewhere shows on the switch when the page is shown again.
            world.Run("cheat setkey defeated_bonemass");
            // Leaving for the Player page and returning shows the World page anew, which is when
            // the switch reads the world's keys.
            world.Run("click Player");
            world.Run("click World");
            // Splitting on BossesLabel keeps only the UI text after that label, so the State found
            // belongs to the boss switches and not to an earlier switch on the page.
            Assert.Contains("[State] " + Lang.Get("switch_on"), world.Run("ui").Split("[BossesLabel]")[1]);
        }

        [Fact]
        public void RaidStartsAtThePlayerAndStopEndsIt()
        {
            using var world = OpenWorldPage();
            world.Run("move 7 0 8");
            world.Run("click Army wolves");
            RandomEvent raid = RandEventSystem.instance.GetActiveEvent();
            Assert.Equal("army_wolves", raid?.m_name);
            // The raid is placed where the player stood when it was started, here 7,0,8.
            Assert.Equal(new Vector3(7f, 0f, 8f), raid.GetPosition());
            Assert.Contains(Lang.Get("raid_started"), world.Run("messages"));

            world.Run("click " + Lang.Get("raid_stop"));
            Assert.False(RandEventSystem.HaveActiveEvent());
            Assert.Contains(Lang.Get("raid_stopped"), world.Run("messages"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ServerRefusesAClientWhoIsNotAdminAndServesAnAdmin(bool admin)
        {
            // A free port and a separate HostProcess give a real server; the --admin flag is added
            // only in the admin case.
            int port = HostProcess.FreePort();
            using var server = new HostProcess("--server " + port + (admin ? " --admin" : string.Empty), null);
            using var world = OpenWorldPage(new SessionOptions { ConnectPort = port });
            string ui = world.Run("ui");
            CanvasGroup controls = world.Session.FindUi("WorldControls").GetComponent<CanvasGroup>();
            Assert.Contains("[AdminNote] " + Lang.Get(admin ? "world_admin_note" : "world_not_admin"), ui);
            Assert.Equal(admin, controls.interactable);
            // A client who is not admin gets the controls card faded to alpha 0.4 and not
            // interactable; an admin gets full alpha.
            Assert.Equal(admin ? 1f : 0.4f, controls.alpha);

            // The faded card can't send; a request made anyway is refused by the server.
            WorldActions.Request(WorldActions.BossOn, 30f, "defeated_bonemass");
            // Polling runs at most 300 times 0.05 seconds, about 15 seconds, until a message
            // arrives or the key is set; the extra 0.2-second wait then lets a late reply land
            // before the asserts.
            for (int i = 0; i < 300 && world.Run("messages").Length == 0 && !ZoneSystem.instance.GetGlobalKey("defeated_bonemass"); i++)
            {
                world.Run("wait 0.05");
            }
            world.Run("wait 0.2");
            Assert.Equal(admin, ZoneSystem.instance.GetGlobalKey("defeated_bonemass"));
            // Only the refused client should see the not-admin message; the admin sees the key set
            // and no such message.
            Assert.Equal(!admin, world.Run("messages").Contains(Lang.Get("world_not_admin")));
        }
    }
}
