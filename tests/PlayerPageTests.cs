// Tests of the Player page's jobs, run as a player does: the menu, the Player tab, its switches, sliders and buttons.
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test opens a fresh world on the Player page. It checks each click's effect both on the
    /// player object and in the ui listing, and clicks by localized label text where a button has
    /// no fixed name.
    /// </summary>
    public class PlayerPageTests
    {
        /// <summary>A world whose player has no-cost, the Creative Hammer in hand and the menu open on the Player page.</summary>
        private static TestWorld OpenPlayerPage()
        {
            // The caller owns the returned world and must dispose of it, as each test does with
            // using.
            var world = new TestWorld();
            foreach (string command in new[] { "cheat nocost", "craft CreativeHammer", "equip CreativeHammer", "button BuildMenu", "click PagePlayer" })
            {
                world.Run(command);
            }
            return world;
        }

        private static string Status(string key, bool on)
        {
            // Builds the exact status-line text for one toggle in either state, so on and off can
            // be told apart in the listing.
            return string.Format(Lang.Get("status_line"), Lang.Get(key), Lang.Get(on ? "switch_on" : "switch_off"));
        }

        private static bool Has(Player player, string effect)
        {
            // Status effects are keyed by the stable hash of their name, so the name is hashed the
            // same way here.
            return player.GetSEMan().HaveStatusEffect(effect.GetStableHashCode());
        }

        [Fact]
        public void GodKeepsThePlayerUnharmedAndFullAndTheStatusLineFollows()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            Assert.Contains(Status("god", false), world.Run("ui"));
            world.Run("click GodSwitch");
            // Damage and the loss of stamina and eitr come after god is turned on. Two frames
            // later all three must be full again.
            world.Run("hurt 10");
            player.AddStamina(-50f);
            player.AddEitr(-50f);
            world.Run("frame 2");
            Assert.True(player.InGodMode());
            Assert.Equal(player.GetMaxHealth(), player.GetHealth());
            Assert.Equal(player.GetMaxStamina(), player.GetStamina());
            Assert.Equal(player.GetMaxEitr(), player.GetEitr());
            Assert.Contains(Status("god", true), world.Run("ui"));

            world.Run("click GodSwitch");
            // With god off, the same 10 damage sticks, so health equals the maximum minus 10.
            world.Run("hurt 10");
            Assert.False(player.InGodMode());
            Assert.Equal(player.GetMaxHealth() - 10f, player.GetHealth());
            Assert.Contains(Status("god", false), world.Run("ui"));
        }

        [Fact]
        public void GhostIsSetAndSharedThroughTheZdoSoOtherPlayersSeeIt()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            world.Run("click GhostSwitch");
            world.Run("frame");
            Assert.True(player.InGhostMode());
            // The flag is written to the player's own ZDO, where other players' objects can read
            // it.
            Assert.True(player.GetComponent<ZNetView>().GetZDO().GetBool(PlayerCheats.GhostKey));

            // Another player's object answers from the flag its owner wrote.
            Player other = Object.Instantiate(world.Session.Scene.GetPrefab("Player"), new Vector3(5f, 0f, 0f), Quaternion.identity).GetComponent<Player>();
            // A newly spawned player reads false until the ghost key is set in its ZDO. After
            // that, InGhostMode follows the flag alone.
            Assert.False(other.InGhostMode());
            other.GetComponent<ZNetView>().GetZDO().Set(PlayerCheats.GhostKey, true);
            Assert.True(other.InGhostMode());

            world.Run("click GhostSwitch");
            world.Run("frame");
            Assert.False(player.InGhostMode());
            Assert.False(player.GetComponent<ZNetView>().GetZDO().GetBool(PlayerCheats.GhostKey));
        }

        [Fact]
        public void FlyMovesAtTheSliderSpeedAndDefaultSpeedRestoresIt()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            // The game's fly speed is saved before the slider changes it, for comparison after the
            // reset button.
            int gameSpeed = Character.m_debugFlySpeed;
            world.Run("click FlySwitch");
            world.Run("slide FlySpeed 60");
            Assert.True(player.IsDebugFlying());
            Assert.Contains("[FlySpeedValue] 60", world.Run("ui"));

            // Escape closes the menu so that Jump reaches the player. While flying, the player
            // ends at y 1, checked to two decimals.
            world.Run("key Escape");
            world.Run("button Jump");
            Assert.Equal(1f, player.transform.position.y, 2);

            world.Run("button BuildMenu");
            world.Run("click PagePlayer");
            // The reset button restores the saved game speed, and the value label shows it.
            world.Run("click " + Lang.Get("fly_speed_reset"));
            Assert.Equal(gameSpeed, Character.m_debugFlySpeed);
            Assert.Contains("[FlySpeedValue] " + gameSpeed, world.Run("ui"));
            world.Run("click FlySwitch");
            world.Run("frame");
            Assert.False(player.IsDebugFlying());
        }

        [Fact]
        public void RestedRunsItsTimeCountsDownStaysWhenInfiniteAndNoneRemovesIt()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            // The 15-minute button gives Rested a time of 900 seconds, 15 times 60, shown as
            // 15:00.
            world.Run("click " + string.Format(Lang.Get("minutes"), 15));
            world.Run("frame 30");
            Assert.Equal(900f, player.GetSEMan().GetStatusEffect("Rested".GetStableHashCode()).m_ttl);
            Assert.Contains(string.Format(Lang.Get("rested_state_left"), "15:00"), world.Run("ui"));
            // One second later the label has counted down to 14:59.
            world.Run("wait 1");
            Assert.Contains(string.Format(Lang.Get("rested_state_left"), "14:59"), world.Run("ui"));

            // In infinite mode, a Rested that is removed by code is back within 2.5 seconds, and
            // the label reads forever.
            world.Run("click " + Lang.Get("rested_infinite"));
            player.GetSEMan().RemoveStatusEffect("Rested".GetStableHashCode());
            world.Run("wait 2.5");
            Assert.True(Has(player, "Rested"));
            Assert.Contains(Lang.Get("rested_state_forever"), world.Run("ui"));

            // Clicking Rested0 under the comfort card removes Rested, and the label reads none.
            world.Run("click CardComfort/Rested0");
            world.Run("frame 30");
            Assert.False(Has(player, "Rested"));
            Assert.Contains(Lang.Get("rested_state_none"), world.Run("ui"));
        }

        [Fact]
        public void BossPowerListsEachPowerKeepsTheChosenOneAndNoneRemovesIt()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            string ui = world.Run("ui");
            // Each status effect whose name starts with GP_ has a label, built by
            // CreativeCatalog.Loc from its display name and object name.
            foreach (StatusEffect power in world.Session.ObjectDB.m_StatusEffects.Where(e => e.name.StartsWith("GP_")))
            {
                Assert.Contains("[Label] " + CreativeCatalog.Loc(power.m_name, power.name), ui);
            }
            string eikthyr = CreativeCatalog.Loc("$se_eikthyr_name", "GP_Eikthyr");
            string bonemass = CreativeCatalog.Loc("$se_bonemass_name", "GP_Bonemass");

            // The chosen power is restored within 2.5 seconds after removal and has a time of 0.
            world.Run("click " + eikthyr);
            player.GetSEMan().RemoveStatusEffect("GP_Eikthyr".GetStableHashCode());
            world.Run("wait 2.5");
            Assert.True(Has(player, "GP_Eikthyr"));
            Assert.Equal(0f, player.GetSEMan().GetStatusEffect("GP_Eikthyr".GetStableHashCode()).m_ttl);

            // Choosing another power replaces the first, so only one is held. Clicking Powers/Item
            // then removes it.
            world.Run("click " + bonemass);
            Assert.False(Has(player, "GP_Eikthyr"));
            Assert.True(Has(player, "GP_Bonemass"));
            world.Run("click Powers/Item");
            Assert.False(Has(player, "GP_Bonemass"));
        }

        [Fact]
        public void FullHealRestoresEverythingAndRemovesTheBadEffects()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            world.Run("hurt 10");
            world.Run("effect Burning");
            world.Run("effect Poison");
            // Rested is added alongside the bad effects to show that healing keeps it while
            // removing Burning and Poison.
            world.Run("effect Rested");
            player.AddStamina(-40f);
            player.AddEitr(-40f);
            world.Run("click " + Lang.Get("heal"));
            Assert.Equal(player.GetMaxHealth(), player.GetHealth());
            Assert.Equal(player.GetMaxStamina(), player.GetStamina());
            Assert.Equal(player.GetMaxEitr(), player.GetEitr());
            Assert.False(Has(player, "Burning") || Has(player, "Poison"));
            Assert.True(Has(player, "Rested"));
            Assert.Contains(Lang.Get("healed"), world.Run("messages"));
        }

        [Fact]
        public void SkillsMaxAndResetAfterAConfirmWithinThreeSeconds()
        {
            using var world = OpenPlayerPage();
            Skills skills = world.Session.Player.GetSkills();
            world.Run("click " + Lang.Get("skills_max"));
            // Max sets every skill in Skills.AllSkills to 100.
            Assert.All(Skills.AllSkills(), t => Assert.Equal(100f, skills.GetSkillLevel(t)));
            Assert.Contains(Lang.Get("skills_maxed"), world.Run("messages"));

            // The first click only arms the button; after 3 s it disarms and a click arms it again.
            world.Run("click " + Lang.Get("skills_reset"));
            // Waiting 3.2 seconds, past the 3-second window, returns the armed button to its plain
            // label.
            world.Run("wait 3.2");
            Assert.Contains("[Label] " + Lang.Get("skills_reset"), world.Run("ui"));
            // The new click only arms the button again, and Swords stays at 100. The confirm click
            // then resets every skill to 0.
            world.Run("click " + Lang.Get("skills_reset"));
            Assert.Equal(100f, skills.GetSkillLevel(Skills.SkillType.Swords));
            world.Run("click " + Lang.Get("clear_confirm"));
            Assert.All(Skills.AllSkills(), t => Assert.Equal(0f, skills.GetSkillLevel(t)));
            Assert.Contains(Lang.Get("skills_were_reset"), world.Run("messages"));
        }

        [Fact]
        public void MapRevealsAndHidesAfterAConfirm()
        {
            using var world = OpenPlayerPage();
            Minimap map = Minimap.instance;
            // Every cell is explored when the explored count equals the texture size squared.
            int all = map.m_textureSize * map.m_textureSize;
            world.Run("click " + Lang.Get("map_reveal"));
            Assert.Equal(all, map.GetExploredCount());
            Assert.Contains(Lang.Get("map_revealed"), world.Run("messages"));

            world.Run("click " + Lang.Get("map_hide"));
            // Hide needs the confirm click. Until then every cell stays explored.
            Assert.Equal(all, map.GetExploredCount());
            world.Run("click " + Lang.Get("clear_confirm"));
            // Only the cells around the player are explored again.
            Assert.True(map.GetExploredCount() < 100);
            Assert.Contains(Lang.Get("map_hidden"), world.Run("messages"));
        }

        [Fact]
        public void MapTeleportTakesCtrlMiddleClickOnlyWhileOnElseTheMapPins()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            world.Run("click MapTeleportSwitch");
            Assert.Contains(Status("map_teleport", true), world.Run("ui"));
            world.Run("key Escape");
            world.Run("button Map");

            // Without Ctrl, a middle click on the map adds a pin, and the player stays at the
            // origin.
            world.Run("mouse middle 1060 640");
            Assert.Single(Minimap.instance.m_pins);
            Assert.Equal(Vector3.zero, player.transform.position);

            // With Ctrl held, a middle click at the same point moves the player to the first pin's
            // x and z, to one decimal, and adds no pin.
            world.Run("keydown LeftControl");
            world.Run("mouse middle 1060 640");
            world.Run("keyup LeftControl");
            Vector3 target = Minimap.instance.m_pins[0];
            Assert.Equal(target.x, player.transform.position.x, 1);
            Assert.Equal(target.z, player.transform.position.z, 1);
            Assert.Single(Minimap.instance.m_pins);

            // With the switch turned off in code, Ctrl plus a middle click pins again, and the
            // player does not move.
            PlayerCheats.SetMapTeleport(false);
            world.Run("keydown LeftControl");
            world.Run("mouse middle 960 540");
            world.Run("keyup LeftControl");
            Assert.Equal(2, Minimap.instance.m_pins.Count);
            Assert.Equal(target.x, player.transform.position.x, 1);
        }

        [Fact]
        public void FreeCameraHidesTheHudShowsAFadingHintAndEndsOnTheExitKey()
        {
            using var world = OpenPlayerPage();
            // Turning on the free camera closes the menu, hides the status line and shows a hint.
            world.Run("click FreeCameraSwitch");
            world.Run("frame 2");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.True(GameCamera.InFreeFly());
            string ui = world.Run("ui");
            Assert.Contains("[Hint]", ui);
            Assert.DoesNotContain("[CreativeStatus]", ui);

            // After 6 seconds the hint has faded and the listing is empty. The right mouse button
            // shows the status, and the left one hides it again.
            world.Run("wait 6");
            Assert.Equal(string.Empty, world.Run("ui"));
            world.Run("mouse right");
            Assert.Contains(Status("free_camera", true), world.Run("ui"));
            world.Run("mouse left");
            Assert.Equal(string.Empty, world.Run("ui"));
            // The build menu does not open while the free camera runs.
            world.Run("button BuildMenu");
            Assert.False(CreativeMenuUI.IsOpen);

            // Backspace ends the free camera, and the status line reads off.
            world.Run("key Backspace");
            Assert.False(GameCamera.InFreeFly());
            Assert.Contains(Status("free_camera", false), world.Run("ui"));
        }

        [Fact]
        public void DeathEndsTheFreeCameraAndRespawnTurnsEverythingOff()
        {
            using var world = OpenPlayerPage();
            world.Run("click GhostSwitch");
            world.Run("click FlySwitch");
            world.Run("click " + Lang.Get("rested_infinite"));
            world.Run("click FreeCameraSwitch");
            world.Run("frame 2");
            // Hurting by 100 kills the player, and the next frame ends the free camera.
            Assert.Equal("the player died", world.Run("hurt 100"));
            world.Run("frame");
            Assert.False(GameCamera.InFreeFly());

            // After respawn every toggle is off, both in PlayerCheats and on the new player. The
            // hammer is taken again so that the status line and page can be checked.
            world.Run("respawn");
            Player player = world.Session.Player;
            Assert.False(PlayerCheats.Ghost || PlayerCheats.Fly || PlayerCheats.RestedForever);
            Assert.False(player.InGhostMode() || player.IsDebugFlying());
            foreach (string command in new[] { "cheat nocost", "craft CreativeHammer", "equip CreativeHammer" }) world.Run(command);
            string ui = world.Run("ui");
            Assert.Contains(Status("ghost", false), ui);
            Assert.Contains(Status("free_camera", false), ui);
            world.Run("button BuildMenu");
            world.Run("click PagePlayer");
            Assert.DoesNotContain("[State] " + Lang.Get("switch_on"), world.Run("ui"));
        }

        [Fact]
        public void LosingAccessUndoesEveryPowerAndRedrawsThePage()
        {
            using var world = OpenPlayerPage();
            Player player = world.Session.Player;
            world.Run("click GodSwitch");
            world.Run("click GhostSwitch");
            world.Run("click FlySwitch");
            // The fly speed is also moved away from the default before access is lost.
            world.Run("slide FlySpeed 90");
            world.Run("click " + Lang.Get("rested_infinite"));
            world.Run("click " + CreativeCatalog.Loc("$se_eikthyr_name", "GP_Eikthyr"));
            world.Run("frame 2");
            Assert.True(player.InGodMode() && player.InGhostMode() && player.IsDebugFlying());

            // Turning no-cost off undoes every power within two frames, sets the fly speed to
            // PlayerCheats.DefaultFlySpeed and turns the God switch off.
            world.Run("cheat nocost");
            world.Run("frame 2");
            Assert.False(player.InGodMode() || player.InGhostMode() || player.IsDebugFlying());
            Assert.False(Has(player, "Rested") || Has(player, "GP_Eikthyr"));
            Assert.Equal(PlayerCheats.DefaultFlySpeed, Character.m_debugFlySpeed);
            Assert.False(Engine.AllObjects.First(go => go != null && go.name == "GodSwitch").GetComponent<UiSwitch>().IsOn);

            // With no-cost on again, the redrawn Player page shows no switch as on, and the status
            // line reads god off.
            world.Run("cheat nocost");
            world.Run("button BuildMenu");
            world.Run("click PagePlayer");
            string ui = world.Run("ui");
            Assert.DoesNotContain("[State] " + Lang.Get("switch_on"), ui);
            Assert.Contains(Status("god", false), ui);
        }
    }
}
