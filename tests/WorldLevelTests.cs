// World-level jobs: creature star levels, language files, settings, hammer effects, the full log.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test builds a TestWorld, either default or through Configured with its own settings
    /// file, and checks what the settings or actions change in the game objects and the log.
    /// </summary>
    public class WorldLevelTests
    {
        [Fact]
        public void StarredCreaturesGrowTintShowStarsAndKeepThemInTheirRagdolls()
        {
            using var world = new TestWorld();
            world.Run("cheat nocost");
            foreach (var (name, level) in new[] { ("Boar", 5), ("Boar", 6), ("Bonemass", 4) })
            {
                // Spawns straight through CreativeActions with the wanted level, not through the
                // menu.
                CreativeActions.Activate(CreativeCatalog.Find(name), new ActionOptions { Quantity = 1, Quality = 1, Level = level });
            }
            // Frames let the spawned creatures, their visuals and their HUD bars appear.
            world.Run("frame 30");

            // Creature picks by name prefix and level; Single fails unless exactly one matches.
            Character boar5 = Creature("Boar", 5), boar6 = Creature("Boar", 6), boss = Creature("Bonemass", 4);
            // Beyond the two level setups (top scale 1.2): 0.12 more a star, and the next tint.
            Assert.Equal(1.44f, Visual(boar5).transform.localScale.x, 3);
            Assert.Equal(1.56f, Visual(boar6).transform.localScale.x, 3);
            Assert.Equal("boar_mat_creative5", Visual(boar5).m_mainRender.sharedMaterials[0].name);
            Assert.NotEqual(Visual(boar5).m_mainRender.sharedMaterials[0].GetFloat("_Hue"), Visual(boar6).m_mainRender.sharedMaterials[0].GetFloat("_Hue"));
            // The growth is on the visual child; the character's own transform keeps scale 1.
            Assert.Equal(1f, boar5.transform.localScale.x);
            // A boss: 0.1 a star over its prefab's scale, every body tinted.
            Assert.Equal(1.3f, boss.transform.localScale.x, 3);
            Assert.Contains(boss.GetComponentsInChildren<Renderer>(true), r => r.sharedMaterials[0].name == "bonemass_mat_stars3");

            // One HUD star copy per star: 4 for level 5, 5 for level 6, and 3 for the boss under
            // its own star row.
            Assert.Equal(4, StarCopies(boar5));
            Assert.Equal(5, StarCopies(boar6));
            Assert.Equal(3, EnemyHud.instance.GetHudObject(boss).transform.Find("Health/CreativeBossStars").childCount);

            foreach (Character c in new[] { boar5, boar6, boss }) c.SetHealth(0f);
            world.Run("frame 5");
            // After the deaths the ragdolls are listed with their scale, which matches the living
            // creature's.
            world.Run("reload ragdoll");
            string ragdolls = world.Run("objects ragdoll");
            Assert.Contains("boar_ragdoll(Clone) at 0 0.1 4 scale 1.44", ragdolls);
            Assert.Contains("boar_ragdoll(Clone) at 0 0.1 4 scale 1.56", ragdolls);
            Assert.Contains("bonemass_ragdoll(Clone) at 0 0.1 4 scale 1.3", ragdolls);
            Ragdoll bossRagdoll = Object.FindObjectsOfType<Ragdoll>().Single(r => r.name.StartsWith("bonemass"));
            Assert.Equal("bonemass_ragdoll_stars3", bossRagdoll.GetComponentInChildren<Renderer>().sharedMaterials[0].name);
        }

        [Fact]
        public void LanguageFilesAreWrittenCompletedAndRead()
        {
            string folder;
            string languages;
            // The first world writes the language files; every key of the built-in tables must
            // appear at the start of a line.
            using (var first = new TestWorld())
            {
                folder = first.Folder;
                languages = Path.Combine(folder, "BepInEx", "config", "ValheimCreativeMenu", "Languages");
                foreach (var (file, table) in new[] { ("English.txt", "English"), ("French.txt", "French") })
                {
                    string text = File.ReadAllText(Path.Combine(languages, file));
                    foreach (string key in Table(table).Keys) Assert.Contains("\n" + key + " = ", text);
                }
            }
            string french = Path.Combine(languages, "French.txt");
            // French.txt loses tab_all and gets its own menu_title; German.txt holds menu_title
            // only.
            File.WriteAllLines(french, File.ReadAllLines(french).Where(l => !l.StartsWith("tab_all ="))
                .Select(l => l.StartsWith("menu_title =") ? "menu_title = Mon menu" : l));
            File.WriteAllText(Path.Combine(languages, "German.txt"), "menu_title = Kreativmenü\n");

            // A second world on the same folder completes French.txt with the missing key and
            // keeps the edited value.
            using var world = new TestWorld(new Host.SessionOptions { Folder = folder });
            string completed = File.ReadAllText(french);
            Assert.Contains("menu_title = Mon menu", completed);
            Assert.Contains("tab_all = " + Table("French")["tab_all"], completed);

            world.Run("language French");
            OpenMenu(world);
            Assert.Contains("[Label] Mon menu", world.Run("ui"));
            world.Run("language German");
            Assert.Equal("Kreativmenü", Lang.Get("menu_title"));
            // A key missing from German.txt falls back to the English text.
            Assert.Equal(Table("English")["tab_all"], Lang.Get("tab_all"));
            world.Run("language English");
            Assert.Equal(Table("English")["menu_title"], Lang.Get("menu_title"));
        }

        [Fact]
        public void SettingsTakeEffect()
        {
            // Window scale, status hidden, undo bound to U, at most 3 spawns, and a history size
            // of 0.
            using var world = Configured("[UI]\nWindowScale = 5\nShowStatus = false\n[Keys]\nUndo = U\n[Gameplay]\nMaxSpawnCount = 3\nHistorySize = 0\n");
            OpenMenu(world);
            Assert.DoesNotContain("[CreativeStatus]", world.Run("ui"));

            // The max-stack spawn is capped by MaxSpawnCount, so 3 boars.
            CreativeActions.Activate(CreativeCatalog.Find("Boar"), new ActionOptions { UseMaxStack = true, Level = 1 });
            world.Run("frame");
            Assert.Equal(3, Lines(world.Run("objects Boar")));

            Place(world, "wood_floor");
            Assert.Equal(1, Lines(world.Run("objects wood_floor")));
            // Ctrl+Z no longer undoes, since Undo is bound to U; Ctrl+U removes the floor.
            world.Run("key LeftControl+Z");
            Assert.Equal(1, Lines(world.Run("objects wood_floor")));
            world.Run("key LeftControl+U");
            Assert.Equal(0, Lines(world.Run("objects wood_floor")));
        }

        [Fact]
        public void DecorParticlesAreHiddenUnlessTheSettingIsOff()
        {
            // Two separate worlds, one per setting value, each disposed at the end of its pass.
            foreach (bool hide in new[] { true, false })
            {
                using var world = Configured("[Gameplay]\nHideDecorParticles = " + (hide ? "true" : "false") + "\n");
                OpenMenu(world);
                Place(world, "SledgeDemolisher", decor: true);
                // Only the placed drop has a network record, so the filter leaves out any other
                // SledgeDemolisher instance.
                ItemDrop placed = Object.FindObjectsOfType<ItemDrop>().Single(d => d.name.StartsWith("SledgeDemolisher") && d.GetComponent<ZNetView>().GetZDO() != null);
                // The placed decor's particles play only when HideDecorParticles is false.
                Assert.Equal(!hide, placed.GetComponentInChildren<ParticleSystem>(true).isPlaying);
            }
        }

        [Fact]
        public void HammerCarriesTheSourceEffectsOnlyWhenAskedAndKnown()
        {
            using (var world = new TestWorld())
            {
                // By default the hammer copies 3 effects from SledgeDemolisher: one particle
                // system, one light and one trail.
                Assert.Contains(world.Log, l => l.Contains("Effets du marteau : 3 effet(s) copié(s) depuis SledgeDemolisher."));
                Assert.Equal(new[] { 1, 1, 1 }, EffectCounts());
            }
            using (var world = Configured("[CreativeHammer]\nEffectsSource = NoSuchWeapon\n"))
            {
                // An unknown source is warned about and nothing is copied.
                Assert.Contains(world.Log, l => l.StartsWith("[Warning") && l.Contains("Effets du marteau : objet introuvable \"NoSuchWeapon\"."));
                Assert.Equal(new[] { 0, 0, 0 }, EffectCounts());
            }
            using (var world = Configured("[CreativeHammer]\nEffects = false\n"))
            {
                // With Effects off nothing is copied and nothing about hammer effects is logged.
                Assert.DoesNotContain(world.Log, l => l.Contains("Effets du marteau"));
                Assert.Equal(new[] { 0, 0, 0 }, EffectCounts());
            }
        }

        [Fact]
        public void FullLogTellsRefusalsPlacedObjectsAndEffectsLightOnlyTheStart()
        {
            // Lines that are logged in Full mode and must be missing in Light mode.
            string[] diagnostics = { "[Effets] SledgeDemolisher", "Pose refusée : ", "[Diag] Posé Wood (immédiat)" };
            using (var world = Configured("[Logs]\nMode = Full\n"))
            {
                PlaceAndRefuse(world);
                foreach (string line in diagnostics) Assert.Contains(world.Log, l => l.Contains(line));
            }
            using (var world = Configured("[Logs]\nMode = Light\n"))
            {
                PlaceAndRefuse(world);
                // In Light mode each line is the load line, the hammer-effects summary, a warning
                // or an error.
                Assert.All(world.Log, l => Assert.True(l.Contains("Creative Menu 2.0.5 chargé.") || l.Contains("Effets du marteau : 3 effet(s)")
                    || l.StartsWith("[Warning") || l.StartsWith("[Error"), l));
            }
        }

        /// <summary>
        /// Places Wood as decor, then the nobuild, move and frame steps bring about the placement
        /// refusal that Full mode logs.
        /// </summary>
        private static void PlaceAndRefuse(TestWorld world)
        {
            OpenMenu(world);
            Place(world, "Wood", decor: true);
            world.Run("wait 2");
            world.Run("nobuild 0 0 6");
            world.Run("move 0 0 3");
            world.Run("frame 3");
        }

        private static TestWorld Configured(string config)
        {
            // A fresh folder with the settings file written before the session starts, so the
            // plug-in reads it when it loads.
            var options = new Host.SessionOptions { Folder = Path.Combine(Path.GetTempPath(), "vcm-tests", System.Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(Path.Combine(options.Folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(options.Folder, "BepInEx", "config", "community.valheim.creativemenu.cfg"), config);
            return new TestWorld(options);
        }

        private static void OpenMenu(TestWorld world)
        {
            foreach (string command in new[] { "cheat nocost", "craft CreativeHammer", "equip CreativeHammer", "button BuildMenu" }) world.Run(command);
        }

        /// <summary>Starts a creative placement of the piece and places it with the hammer.</summary>
        private static void Place(TestWorld world, string piece, bool decor = false)
        {
            ActionOptions options = ActionOptions.Quick();
            options.PlaceAsDecor = decor;
            // Activate returns true once the placement is armed; the inventory is hidden and two
            // frames pass before Attack places the piece.
            Assert.True(CreativeActions.Activate(CreativeCatalog.Find(piece), options));
            InventoryGui.instance.Hide();
            world.Run("frame 2");
            world.Run("button Attack");
        }

        /// <summary>
        /// Counts non-empty output lines, leaving out those starting with "Player" or
        /// "CreativeMenu_".
        /// </summary>
        private static int Lines(string text) => text.Split('\n').Count(l => l.Length > 0 && !l.StartsWith("Player") && !l.StartsWith("CreativeMenu_"));

        private static Character Creature(string prefab, int level)
        {
            return Character.GetAllCharacters().Single(c => c.name.StartsWith(prefab) && c.GetLevel() == level);
        }

        private static LevelEffects Visual(Character character) => character.GetComponentInChildren<LevelEffects>();

        private static int StarCopies(Character character)
        {
            // Counts the star copies in the creature's HUD object, inactive ones included.
            return EnemyHud.instance.GetHudObject(character).GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("CreativeStar"));
        }

        private static int[] EffectCounts()
        {
            // Counts particle systems, lights and trail renderers on the hammer prefab, inactive
            // ones included, in that order.
            GameObject hammer = ObjectDB.instance.GetItemPrefab("CreativeHammer");
            return new[] { hammer.GetComponentsInChildren<ParticleSystem>(true).Length, hammer.GetComponentsInChildren<Light>(true).Length,
                hammer.GetComponentsInChildren<TrailRenderer>(true).Length };
        }

        private static Dictionary<string, string> Table(string name)
        {
            // Reads a private static language table by name through reflection.
            return (Dictionary<string, string>)typeof(Lang).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }
}
