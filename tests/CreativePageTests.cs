// Tests of the Creative page's jobs (issue 6): getting the hammer, browsing, searching, giving items
// and sets, spawning creatures, clearing the inventory and access, driven through the host as a player would.
using System;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    public class CreativePageTests
    {
        /// <summary>
        /// Each test builds its own world and disposes it through using, so no state carries over
        /// between tests.
        /// </summary>
        private static TestWorld NewWorld(SessionOptions options = null) => new TestWorld(options);

        /// <summary>No-cost on, the Creative Hammer crafted and equipped, the menu opened with it.</summary>
        private static void OpenMenu(TestWorld world)
        {
            // The command works as a toggle: the last test sends it a second time, and actions are
            // then refused.
            world.Run("cheat nocost");
            Assert.Equal("crafted CreativeHammer", world.Run("craft CreativeHammer"));
            Assert.Equal("equipped CreativeHammer", world.Run("equip CreativeHammer"));
            world.Run("button BuildMenu");
            // Each step of OpenMenu is asserted, so a failing precondition fails here instead of
            // surfacing as a confusing later assertion.
            Assert.True(CreativeMenuUI.IsOpen);
        }

        /// <summary>Erases the field's text and types the new one into it.</summary>
        private static void Type(TestWorld world, string field, string text) => world.Run("type " + field + " " + new string('\b', 20) + text);

        /// <summary>Searches for the text and selects the first cell.</summary>
        private static void Select(TestWorld world, string search)
        {
            // Type sends twenty backspaces before the text, so it fully replaces only fields
            // holding at most twenty characters.
            Type(world, "Search", search);
            // "click Cell" acts on the first cell of the filtered grid, so the search text must
            // make the wanted entry come first.
            world.Run("click Cell");
        }

        private static string Text(TestWorld world, string ui) => world.Session.FindUi(ui).GetComponent<TMP_Text>().text;

        /// <summary>
        /// The counter label must start with the number followed by a space; for example, "35 …"
        /// parses to 35.
        /// </summary>
        private static int Results(TestWorld world) => int.Parse(Text(world, "Counter").Split(' ')[0]);

        /// <summary>
        /// Each inventory line reads "Name xCount qQuality vVariant", with " equipped" appended for
        /// the equipped item.
        /// </summary>
        private static string[] Inventory(TestWorld world) => world.Run("inventory").Split('\n');

        /// <summary>
        /// Matching uses a name prefix, so instance names only have to begin with the creature's
        /// name.
        /// </summary>
        private static Character[] Spawned(string name) =>
            UnityEngine.Object.FindObjectsOfType<Character>().Where(c => c.name.StartsWith(name)).ToArray();

        [Fact]
        public void CreativeHammerIsRegisteredWithItsRecipeAndCanBeCraftedAndEquipped()
        {
            using TestWorld world = NewWorld();
            ObjectDB db = world.Session.ObjectDB;
            GameObject prefab = db.GetItemPrefab("CreativeHammer");
            // The hammer prefab must be the same object in the ObjectDB and in the scene's prefab
            // list.
            Assert.Same(prefab, world.Session.Scene.GetPrefab("CreativeHammer"));
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(4, shared.m_maxQuality);
            // The hammer must carry its own icon rather than reusing the stock hammer's.
            Assert.NotSame(db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0], shared.m_icons[0]);
            // Single throws if there are zero recipes or more than one, so exactly one recipe must
            // produce the hammer.
            Recipe recipe = db.m_recipes.Single(r => r.m_item == prefab.GetComponent<ItemDrop>());
            Assert.Equal("$piece_workbench", recipe.m_craftingStation.m_name);

            OpenMenu(world);
            // A single line proves crafting with no cost added the hammer and nothing else.
            Assert.Equal("CreativeHammer x1 q1 v0 equipped", Inventory(world).Single());
        }

        [Fact]
        public void ADatabaseWithoutTheStockHammerRegistersNothingAndTheGameGoesOn()
        {
            using TestWorld world = NewWorld();
            var go = new GameObject("_OtherDB");
            // The object stays inactive while the component is added, so the database starts only
            // after SetActive(true). By then m_items holds Wood alone, with no stock Hammer.
            go.SetActive(false);
            ObjectDB db = go.AddComponent<ObjectDB>();
            db.m_items.Add(world.Session.ObjectDB.GetItemPrefab("Wood"));
            go.SetActive(true);

            Assert.Null(db.GetItemPrefab("CreativeHammer"));
            Assert.Empty(db.m_recipes);
            world.Run("frame 10");
            // After ten frames the log must hold no line starting with "[Error".
            Assert.DoesNotContain(world.Log, l => l.StartsWith("[Error"));
        }

        [Fact]
        public void TabsAndOriginsListTheirEntriesAndACellFillsTheDetails()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);

            // The DLC piece and helmet are filed under DLC alone, not under Building or Armor.
            var expected = new (string Tab, int Count)[]
            {
                ("TabAll", 35), ("TabWeaponsTools", 5), ("TabArmor", 4), ("TabConsumables", 3),
                ("TabMaterials", 8), ("TabPieces", 7), ("TabNature", 3), ("TabCreatures", 2), ("TabBosses", 1), ("TabDlc", 2),
            };
            foreach (var (tab, count) in expected)
            {
                world.Run("click " + tab);
                // The message carries the raw counter text, so a mismatch shows what the label
                // actually read.
                Assert.True(count == Results(world), tab + ": " + Text(world, "Counter"));
            }
            Select(world, "piece_dlc_banner");
            UnityEngine.UI.Image icon = world.Session.FindUi("IconSlot/Icon").GetComponent<UnityEngine.UI.Image>();
            Assert.Contains(Lang.Get("dlc_owned"), Text(world, "Info"));
            // The owned DLC piece's icon is drawn at full alpha.
            Assert.Equal(1f, icon.color.a);
            Select(world, "HelmetDlc");
            Assert.Contains(Lang.Get("dlc_not_owned"), Text(world, "Info"));
            // The unowned helmet's icon is dimmed to 0.4, compared to three decimal places.
            Assert.Equal(0.4f, icon.color.a, 3);
            Type(world, "Search", "");
            world.Run("click TabAll");
            world.Run("click SourceMods");
            // The search is cleared and the All tab chosen first, so only the origin filter limits
            // the two mod entries.
            Assert.Equal(2, Results(world));
            Select(world, "thunder");
            Assert.Equal("Thunder axe", Text(world, "Name"));
            // The info line joins the tab name and the origin with "  ·  ".
            Assert.Contains(Lang.Get("tab_weapons") + "  ·  " + Lang.Get("source_mods"), Text(world, "Info"));
            Assert.Contains("ThunderAxe_ModItem", Text(world, "Info"));
            Assert.Equal("An axe added by another mod.", Text(world, "Desc"));
            Assert.True(world.Session.FindUi("IconSlot/Icon").GetComponent<UnityEngine.UI.Image>().enabled);
            world.Run("click SourceVanilla");
            // The search still holds "thunder", and its only hit comes from a mod, so the Vanilla
            // origin lists nothing.
            Assert.Equal(0, Results(world));

            // Resetting the origin to All is needed, or the Vanilla filter would stay active on
            // the Bosses tab.
            world.Run("click SourceAll");
            world.Run("click TabBosses");
            Select(world, "bonemass");
            Assert.Contains(Lang.Get("tab_bosses") + "  ·  " + Lang.Get("source_vanilla"), Text(world, "Info"));
            // A boss shows its health in the description instead of item text.
            Assert.Equal(Lang.Get("health") + " 5000", Text(world, "Desc"));
        }

        [Fact]
        public void SearchMatchesNameOrPrefabInAnyCaseEnterGivesTheFirstHitAndTypingKeepsKeysFromTheGame()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            // "THUNDER AXE" matches the display name "Thunder axe" despite the case and the space.
            Type(world, "Search", "THUNDER AXE");
            Assert.Equal(1, Results(world));
            // "moditem" matches only the prefab name ThunderAxe_ModItem, so prefab names are
            // searched too.
            Type(world, "Search", "moditem");
            Assert.Equal(1, Results(world));
            Type(world, "Search", "nothing-like-this");
            Assert.Equal(0, Results(world));
            Assert.Equal(Lang.Get("empty_results"), Text(world, "Empty"));

            Type(world, "Search", "raspberry");
            // While the search field is being typed into, the Inventory key does not close the
            // menu.
            world.Run("button Inventory");
            Assert.True(CreativeMenuUI.IsOpen);
            // Enter gives one unit of the first hit.
            world.Run("enter");
            Assert.Contains("Raspberry x1 q1 v0", Inventory(world));
            world.Run("button Inventory");
            // After Enter, the same key closes the menu again.
            Assert.False(CreativeMenuUI.IsOpen);
        }

        [Fact]
        public void GiveAddsTheQuantityInStacksWithItsMessage()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            Select(world, "Wood");
            Type(world, "Qty", "120");
            world.Run("click Primary");

            // 120 wood is split into full stacks of 50, giving 50 + 50 + 20.
            Assert.Equal(new[] { "Wood x50 q1 v0", "Wood x50 q1 v0", "Wood x20 q1 v0" }, Inventory(world).Where(l => l.StartsWith("Wood")));
            Assert.Contains("TopLeft: +120 Wood", world.Run("messages"));
        }

        [Fact]
        public void CellClicksAndStepsGiveAtTheChosenQualityAndVariantClampedToTheItem()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            Select(world, "ArmorBronzeChest");
            // Minus at a quantity of 1 keeps it at 1.
            world.Run("click Minus");
            Assert.Equal("1", world.Session.FindUi("Qty").GetComponent<TMP_InputField>().text);
            world.Run("click Plus");
            for (int i = 0; i < 5; i++) world.Run("click RowQuality/Plus");
            for (int i = 0; i < 3; i++) world.Run("click RowVariant/Plus");
            // Five Plus clicks from quality 1 stop at the item's maximum of 4, and the variant
            // stops at 3 of 3.
            Assert.Equal("4 / 4", Text(world, "RowQuality/Value"));
            Assert.Equal("3 / 3", Text(world, "RowVariant/Value"));

            world.Run("click Cell double");
            // The variant shown as 3 / 3 is stored as v2. Armour lines are x1 each, so the count
            // of lines counts units.
            Assert.Equal(5, Inventory(world).Count(l => l == "ArmorBronzeChest x1 q4 v2"));
            world.Run("click Cell right");
            // A right-click on the cell adds exactly one more chest.
            Assert.Equal(6, Inventory(world).Count(l => l == "ArmorBronzeChest x1 q4 v2"));

            Select(world, "Raspberry");
            // Selecting Raspberry clamps the quality to its maximum of 1.
            Assert.Equal("1 / 1", Text(world, "RowQuality/Value"));
            world.Run("click Max");
            world.Run("click Primary");
            // For raspberries, Max sets the quantity to one full stack of 50.
            Assert.Contains("Raspberry x50 q1 v0", Inventory(world));
        }

        [Fact]
        public void QuantityClampsAndAFullInventoryKeepsWhatFitted()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            Select(world, "Wood");
            Type(world, "Qty", "0");
            world.Run("click Primary");
            // A quantity of 0 is raised to 1.
            Assert.Contains("Wood x1 q1 v0", Inventory(world));

            Type(world, "Qty", "99999");
            // The field caps the typed value at 9999.
            Assert.Equal("9999", world.Session.FindUi("Qty").GetComponent<TMP_InputField>().text);
            world.Run("click Primary");
            Inventory inventory = world.Session.Player.GetInventory();
            Assert.Equal(inventory.GetWidth() * inventory.GetHeight(), inventory.GetAllItems().Count);
            // Every slot is filled, and all but one hold wood; the remaining slot holds the
            // equipped hammer.
            Assert.Equal(inventory.GetAllItems().Count - 1, inventory.GetAllItems().Count(i => i.m_shared.m_name == "$item_wood"));
            Assert.True(inventory.CountItems("$item_wood") < 9999);
            // Wood that did not fit is dropped, and a centre message reports the full inventory.
            Assert.Contains("Center: " + Lang.Get("inventory_full"), world.Run("messages"));
        }

        [Fact]
        public void GiveTheFullSetPutsOneOfEachPieceOfTheSet()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            Select(world, "HelmetBronze");
            Type(world, "Qty", "5");
            // With a quantity of 5, Tertiary still gives a single copy of each piece in the set.
            world.Run("click Tertiary");

            string[] items = Inventory(world);
            foreach (string piece in new[] { "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs" })
            {
                Assert.Single(items, l => l.StartsWith(piece + " x1"));
            }
            // The message is formatted with 3 and 3 for the three pieces of the bronze set.
            Assert.Contains("TopLeft: " + string.Format(Lang.Get("set_given"), 3, 3), world.Run("messages"));
        }

        [Fact]
        public void SpawnPutsTheCreaturesInFrontAtTheirLevelTamedWhenTheyCanBe()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            world.Run("click TabCreatures");
            Select(world, "boar");
            Type(world, "Qty", "3");
            world.Run("click RowLevel/Plus");
            world.Run("click RowLevel/Plus");
            world.Run("click Tamed");
            // Two Plus clicks show two stars, and the assertions below find the boars at level 3.
            Assert.Equal(string.Format(Lang.Get("stars_value"), 2), Text(world, "RowLevel/Value"));
            world.Run("click Primary");

            Character[] boars = Spawned("Boar");
            Assert.Equal(3, boars.Length);
            Assert.All(boars, b => Assert.Equal(3, b.GetLevel()));
            Assert.All(boars, b => Assert.True(b.GetComponent<Tameable>().IsTamed()));
            // Boars land within 2.6 units of (0, 0, 4) on the ground plane, with one exactly at
            // (0, 0.1, 4).
            Assert.All(boars, b => Assert.InRange(Vector3.Distance(new Vector3(b.transform.position.x, 0f, b.transform.position.z), new Vector3(0f, 0f, 4f)), 0f, 2.6f));
            Assert.Contains(boars, b => Vector3.Distance(b.transform.position, new Vector3(0f, 0.1f, 4f)) < 0.01f);

            Select(world, "neck");
            Type(world, "Qty", "50");
            world.Run("click Primary");
            Character[] necks = Spawned("Neck");
            // The 50 requested necks are capped at the configured maximum spawn count.
            Assert.Equal(CreativeMenuPlugin.MaxSpawnCount.Value, necks.Length);
            // Necks get no Tameable component.
            Assert.All(necks, n => Assert.Null(n.GetComponent<Tameable>()));
        }

        [Fact]
        public void ClearInventoryNeedsASecondClickWithinThreeSecondsAndKeepsTheHammers()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            world.Run("craft CreativeHammer");
            Select(world, "Wood");
            world.Run("click Primary");
            world.Run("click ClearInventory");
            TMP_Text label = world.Session.FindUi("ClearInventory").GetComponentInChildren<TMP_Text>();
            // GetParsedText strips rich-text tags, so the plain confirmation text can be compared.
            Assert.Equal(Lang.Get("clear_confirm"), label.GetParsedText());
            world.Run("wait 3.2");
            // After 3.2 seconds the label reverts, so the next click only arms the confirmation
            // again and the wood stays.
            Assert.Equal(Lang.Get("clear_inventory"), label.text);
            world.Run("click ClearInventory");
            Assert.Contains("Wood x1 q1 v0", Inventory(world));

            world.Run("click ClearInventory");
            // The second click within the window clears the inventory but keeps both hammers, the
            // equipped one and the spare.
            Assert.Equal(new[] { "CreativeHammer x1 q1 v0 equipped", "CreativeHammer x1 q1 v0" }, Inventory(world));
            // The message is formatted with 1, matching the single wood line that was removed.
            Assert.Contains("TopLeft: " + string.Format(Lang.Get("inventory_cleared"), 1), world.Run("messages"));
        }

        [Fact]
        public void WithoutNoCostEveryActionIsRefusedAndANoBuildCostWorldAllowsThem()
        {
            using TestWorld world = NewWorld();
            OpenMenu(world);
            Select(world, "Wood");
            // Toggling no-cost off makes the next action refused with a message, and the menu
            // closes.
            world.Run("cheat nocost");
            world.Run("click Primary");
            Assert.DoesNotContain(Inventory(world), l => l.StartsWith("Wood"));
            Assert.Contains("Center: " + Lang.Get("no_access"), world.Run("messages"));
            Assert.False(CreativeMenuUI.IsOpen);

            // The world key NoBuildCost grants access again. The Wood selection survives
            // reopening, so Primary gives one wood.
            world.Run("cheat setkey NoBuildCost");
            world.Run("button BuildMenu");
            Assert.True(CreativeMenuUI.IsOpen);
            world.Run("click Primary");
            Assert.Contains("Wood x1 q1 v0", Inventory(world));
        }
    }
}
