// Tests of the user data's jobs (issue 4): favourites, recents and quick-bar slots, used from the
// host as a player would, and kept on disk between game starts.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test gets its own TestWorld folder and plays through host commands; one test instead
    /// runs two host processes on one folder to check the data file survives a restart.
    /// </summary>
    public class UserDataTests
    {
        private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

        private static TestWorld NewWorld() => new TestWorld();

        /// <summary>Drops the loaded user data, as a new process has none, so the next use reads the file.</summary>
        private static void ReloadUserData()
        {
            // Clearing the cached quick bar makes the next use read the file again; copying
            // _version into _saved is the same reset TestWorld applies at start.
            typeof(UserData).GetField("_hotbar", Statics).SetValue(null, null);
            typeof(UserData).GetField("_saved", Statics).SetValue(null, typeof(UserData).GetField("_version", Statics).GetValue(null));
        }

        /// <summary>
        /// Where the user data is kept inside the world's folder; one test puts a directory at this
        /// path so the write fails.
        /// </summary>
        private static string DataFile(TestWorld world) =>
            Path.Combine(world.Folder, "BepInEx", "config", "ValheimCreativeMenu", "UserData.txt");

        /// <summary>No-cost on, the Creative Hammer crafted and equipped, the menu opened on a tab.</summary>
        private static void OpenMenu(TestWorld world, string tab)
        {
            world.Run("cheat nocost");
            world.Run("craft CreativeHammer");
            // The reply is checked so the hammer is really in hand before the build-menu button is
            // pressed.
            Assert.Equal("equipped CreativeHammer", world.Run("equip CreativeHammer"));
            world.Run("button BuildMenu");
            Assert.True(CreativeMenuUI.IsOpen);
            world.Run("click " + tab);
        }

        /// <summary>The prefab names the grid shows, in order.</summary>
        private static string[] Shown() =>
            UnityEngine.Object.FindObjectsOfType<CreativeCell>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.Entry.PrefabName).ToArray();

        /// <summary>
        /// FindUi("Cell") gives the first cell of the grid, the entry the "click Cell" commands act
        /// on.
        /// </summary>
        private static CreativeCell FirstCell(TestWorld world) => world.Session.FindUi("Cell").GetComponent<CreativeCell>();

        /// <summary>The HUD quick bar's slot (1-8), found while hidden too.</summary>
        private static Transform HudSlot(int number) =>
            Engine.AllObjects.First(g => g.name == "CreativeHotbarHud").transform.Find("Slot" + number);

        /// <summary>
        /// Slot icons are enabled only while the slot holds an entry, so enabled means assigned.
        /// </summary>
        private static Image HudSlotIcon(int number) => HudSlot(number).Find("Icon").GetComponent<Image>();

        [Fact]
        public void MiddleClickOrDiamondTogglesAFavouriteAndTheFavoritesTabListsIt()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world, "Favorites");
            Assert.Contains(Lang.Get("empty_favorites"), world.Run("ui"));

            world.Run("click Building");
            // Middle-click on the first Building cell, guard_stone, marks it as a favourite.
            world.Run("click Cell middle");
            Assert.Equal("guard_stone", FirstCell(world).Entry.PrefabName);
            Assert.True(FirstCell(world).Favorite.enabled);
            world.Run("click Favorites");
            Assert.Equal(new[] { "guard_stone" }, Shown());

            // The diamond of the details panel removes it again, and the tab empties.
            world.Run("click Cell");
            // Opening the cell's details and pressing the diamond removes the favourite again.
            world.Run("click Favorite");
            Assert.Empty(Shown());
            Assert.Contains(Lang.Get("empty_favorites"), world.Run("ui"));
            world.Run("click Building");
            // Back on Building, the cell's favourite mark is off as well.
            Assert.False(FirstCell(world).Favorite.enabled);
        }

        [Fact]
        public void GiveSpawnAndPlacePutTheEntryFirstOnTheRecentTab()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world, "Recent");
            Assert.Contains(Lang.Get("empty_recents"), world.Run("ui"));

            // Give, spawn, place, then give again. Uses in order CarrotSeeds, Boar, guard_stone,
            // CarrotSeeds give the Recent tab CarrotSeeds, guard_stone, Boar: newest first, and a
            // repeated entry moves to the front instead of being listed twice.
            foreach (string tab in new[] { "Materials", "Creatures", "Building", "Materials" })
            {
                // The menu can be closed after an action, so it is reopened before the next tab is
                // clicked.
                if (!CreativeMenuUI.IsOpen) world.Run("button BuildMenu");
                world.Run("click " + tab);
                world.Run("click Cell double");
                // Double-clicking a building piece arms it on the hammer; Attack places it.
                if (tab == "Building") world.Run("button Attack");
            }
            Assert.Contains("CarrotSeeds", world.Run("inventory"));
            Assert.Contains("Boar", world.Run("objects Boar"));
            Assert.Contains("guard_stone", world.Run("objects guard_stone"));

            world.Run("button BuildMenu");
            world.Run("click Recent");
            Assert.Equal(new[] { "CarrotSeeds", "guard_stone", "Boar" }, Shown());
        }

        [Fact]
        public void NumberKeysDragAndRightClickSetMoveAndClearQuickBarSlots()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world, "Building");
            world.Run("hover Cell");
            // A number key while hovering a cell assigns that entry to the slot; the message, the
            // cell's number badge, the menu slot and the HUD slot all follow.
            world.Run("key Alpha3");
            string assigned = string.Format(Lang.Get("hotbar_assigned"), FirstCell(world).Entry.DisplayName, 3);
            Assert.Contains(assigned, world.Run("messages"));
            Assert.Equal("3", FirstCell(world).HotbarNumber.text);
            Assert.True(world.Session.FindUi("Slot3/Icon").GetComponent<Image>().enabled);
            Assert.True(HudSlotIcon(3).enabled);

            // Dropped on slot 5, the entry leaves slot 3.
            world.Run("drag Cell -> Slot5");
            Assert.Equal("5", FirstCell(world).HotbarNumber.text);
            Assert.False(world.Session.FindUi("Slot3/Icon").GetComponent<Image>().enabled);
            Assert.True(world.Session.FindUi("Slot5/Icon").GetComponent<Image>().enabled);
            Assert.False(HudSlotIcon(3).enabled);
            Assert.True(HudSlotIcon(5).enabled);

            // Right-click clears the slot, and the cell loses its number.
            world.Run("click Slot5 right");
            Assert.Equal(string.Empty, FirstCell(world).HotbarNumber.text);
            Assert.False(world.Session.FindUi("Slot5/Icon").GetComponent<Image>().enabled);
            Assert.False(HudSlotIcon(5).enabled);

            world.Run("click Creatures");
            world.Run("hover Cell");
            world.Run("key Alpha1");
            // Creatures are refused for the quick bar; GetHotbar is zero-based, so key 1 is index
            // 0, which stays empty.
            Assert.Contains("Center: " + Lang.Get("hotbar_no_creatures"), world.Run("messages"));
            Assert.Null(UserData.GetHotbar(0));
        }

        [Fact]
        public void HotbarKeyInGameArmsTheHammerAndAnEmptySlotIsLeftToTheGame()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world, "Materials");
            world.Run("hover Cell");
            world.Run("key Alpha2");
            // Escape closes the menu so the next number key goes to the game instead of assigning
            // a slot.
            world.Run("key Escape");
            Assert.False(CreativeMenuUI.IsOpen);

            // Outside the menu, key 2 arms the hammer with slot 2's entry; the selected piece has
            // the "CreativeMenu_" prefix and a ghost is shown.
            world.Run("key Alpha2");
            Player player = world.Session.Player;
            Assert.Equal("CreativeMenu_CarrotSeeds", player.GetSelectedPiece().name);
            Assert.NotNull(player.GetPlacementGhost());
            // Only the active slot's outline is shown.
            Assert.True(HudSlot(2).Find("Outline").gameObject.activeSelf);
            Assert.False(HudSlot(1).Find("Outline").gameObject.activeSelf);

            // Slot 1 is empty: the game's own hotbar uses its first item, the hammer, and puts it away.
            world.Run("key Alpha1");
            Assert.DoesNotContain("equipped", world.Run("inventory"));
        }

        [Fact]
        public void FavouritesRecentsAndSlotsAreBackAfterTheGameStartsAgain()
        {
            // Both host runs share this folder, so the second reads the file the first wrote.
            string folder = Path.Combine(Path.GetTempPath(), "vcm-tests", Guid.NewGuid().ToString("N"));
            // First run: favourite guard_stone, put the first Materials cell on slot 4, and spawn
            // the first creature, which becomes the only recent entry.
            string first = RunHost(folder, "cheat nocost", "craft CreativeHammer", "equip CreativeHammer", "button BuildMenu",
                "click Building", "click Cell middle", "click Materials", "hover Cell", "key Alpha4", "messages",
                "click Creatures", "click Cell double");
            Assert.Contains("assigned to slot 4", first);

            // Second run: hover the first Favorites cell and the first Recent cell with a ui dump
            // after each, then use slot 4 outside the menu.
            string second = RunHost(folder, "cheat nocost", "craft CreativeHammer", "equip CreativeHammer", "button BuildMenu",
                "click Favorites", "hover Cell", "ui", "click Recent", "hover Cell", "ui", "key Escape", "key Alpha4", "player");
            Assert.Contains("selected piece CreativeMenu_CarrotSeeds", second);
            // One footer per ui dump: the first shows the favourite guard_stone with its favourite
            // mark, the second the recent Boar.
            string[] footers = second.Split('\n').Where(l => l.StartsWith("[Footer]")).ToArray();
            Assert.Equal(2, footers.Length);
            Assert.Contains("guard_stone", footers[0]);
            Assert.Contains("(" + Lang.Get("favorite") + ")", footers[0]);
            Assert.Contains("Boar", footers[1]);
        }

        /// <summary>Starts the host program as its own process on the folder, feeds it commands, then quits it.</summary>
        private static string RunHost(string folder, params string[] commands)
        {
            using var host = new HostProcess(string.Empty, null, folder);
            return host.Run(string.Join("\n", commands));
        }

        [Fact]
        public void AFailedWriteWarnsAndKeepsTheDataForTheSaveOnQuit()
        {
            // Not under using, because the test checks the file after the world is disposed.
            var world = NewWorld();
            // A directory at the data file's path makes writing the file fail.
            Directory.CreateDirectory(DataFile(world));
            OpenMenu(world, "Building");
            world.Run("click Cell middle");
            world.Run("frame 10");
            // The write runs in the background, so its warning may come after the frames.
            SpinWait.SpinUntil(() => world.Log.Any(l => l.StartsWith("[Warning") && l.Contains("UserData.txt")), 10000);
            Assert.Contains(world.Log, l => l.StartsWith("[Warning") && l.Contains("UserData.txt"));

            // With the directory gone, the save on quit can write, and the favourite kept in
            // memory reaches the file.
            Directory.Delete(DataFile(world));
            world.Dispose();
            Assert.Contains("favorites = guard_stone", File.ReadAllText(DataFile(world)));
        }

        [Fact]
        public void ADamagedFileGivesEmptyLists()
        {
            using TestWorld world = NewWorld();
            // Binary characters, a "hotbar" line and a line with an empty key stand for a damaged
            // file.
            File.WriteAllText(DataFile(world), "\0\u0001garbage\nhotbar\n= guard_stone\n");
            // Forces the next use to read the damaged file.
            ReloadUserData();
            OpenMenu(world, "Favorites");
            Assert.Contains(Lang.Get("empty_favorites"), world.Run("ui"));
            // All eight slots (indexes 0 to 7) and the recents come back empty: nothing from the
            // damaged file is used.
            Assert.True(Enumerable.Range(0, 8).All(i => UserData.GetHotbar(i) == null));
            Assert.Empty(UserData.Recents);
        }
    }
}
