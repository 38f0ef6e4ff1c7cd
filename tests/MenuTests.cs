// Tests of the menu's jobs (issue 3): opening and its refusals, the pages, closing and reopening,
// the HUD quick bar and the status line, all driven through the host as a player would.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>
    /// Each test builds its own TestWorld and checks the interface through the ui command, whose
    /// lines read "[ObjectName] text", and through components found with FindUi.
    /// </summary>
    public class MenuTests
    {
        /// <summary>No-cost on, the Creative Hammer crafted and equipped.</summary>
        private static void TakeHammer(TestWorld world)
        {
            world.Run("cheat nocost");
            world.Run("craft CreativeHammer");
            // Asserting the equip output makes a failed craft fail here rather than later as a
            // menu that does not open.
            Assert.Equal("equipped CreativeHammer", world.Run("equip CreativeHammer"));
        }

        /// <summary>
        /// A line starting with "[name]" means the ui listing contains that object, which these
        /// tests treat as shown on screen.
        /// </summary>
        private static bool Shows(TestWorld world, string objectName) =>
            world.Run("ui").Split('\n').Any(l => l.StartsWith("[" + objectName + "]"));

        /// <summary>
        /// Reads the color of the first TMP text under the button. Gold marks the selected tab or
        /// page, and UiKit.TextColor marks an unselected one.
        /// </summary>
        private static Color LabelColor(TestWorld world, string button) =>
            world.Session.FindUi(button).GetComponentInChildren<TMP_Text>().color;

        [Fact]
        public void BuildMenuWithTheCreativeHammerOpensTheWindowOverTheInventory()
        {
            using TestWorld world = new TestWorld();
            TakeHammer(world);
            // The quick-bar hints appear as soon as the hammer is equipped, before the menu opens.
            Assert.True(Shows(world, "CreativeHints"));
            world.Run("button BuildMenu");

            string ui = world.Run("ui");
            Assert.True(CreativeMenuUI.IsOpen);
            Assert.True(InventoryGui.IsVisible());
            Assert.False(Hud.IsPieceSelectionVisible());
            // Each label is matched as a whole line end: it is wrapped in "] " and a newline, and
            // a newline is appended to the listing. A label that is only the start of a longer
            // text therefore does not pass.
            foreach (string label in new[] { Lang.Get("menu_title"), Lang.Get("top_player"), Lang.Get("top_world"), "X",
                Lang.Get("tab_favorites"), Lang.Get("tab_recents"), Lang.Get("tab_all"), Lang.Get("tab_weapons"), Lang.Get("tab_armor"),
                Lang.Get("tab_consumables"), Lang.Get("tab_materials"), Lang.Get("tab_pieces"), Lang.Get("tab_nature"),
                Lang.Get("tab_creatures"), Lang.Get("tab_bosses"), Lang.Get("tab_dlc"),
                Lang.Get("source_all"), Lang.Get("source_vanilla"), Lang.Get("source_mods") })
            {
                Assert.Contains("] " + label + "\n", ui + "\n");
            }
            Assert.Contains("[Placeholder] " + Lang.Get("search_placeholder"), ui);
            Assert.Contains("[Empty] " + Lang.Get("details_empty"), ui);
            Assert.Contains("[Credits] " + string.Format(Lang.Get("credits"), "2.0.5"), ui);
            // There must be exactly eight number labels, 1 to 8, in that order.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "[Number] " + i), ui.Split('\n').Where(l => l.StartsWith("[Number]")));
            // The counter line reads "[Counter] N ...". Field 1 after splitting on spaces is N.
            int results = int.Parse(ui.Split('\n').Single(l => l.StartsWith("[Counter]")).Split(' ')[1]);
            Assert.True(results > 20);
            // The active cells in the grid's content must equal the counter, so cells outside the
            // results are not active.
            Transform content = world.Session.FindUi("GridFrame").GetComponent<ScrollRect>().content;
            Assert.Equal(results, content.GetComponentsInChildren<CreativeCell>().Count(c => c.gameObject.activeSelf));
            // The inventory behind is hidden, and so is the HUD quick bar.
            Assert.DoesNotContain("[Title] Inventory", ui);
            Assert.DoesNotContain("[CreativeHints]", ui);
        }

        [Fact]
        public void BuildMenuIsRefusedWithoutNoCostAndLeftToTheGameWithoutTheCreativeHammer()
        {
            using TestWorld world = new TestWorld();
            // Running the cheat after TakeHammer turns no-cost off. The menu is refused with a
            // centered message, and the hints disappear.
            TakeHammer(world);
            world.Run("cheat nocost");
            world.Run("button BuildMenu");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.False(InventoryGui.IsVisible());
            Assert.Contains("Center: " + Lang.Get("no_access"), world.Run("messages"));
            Assert.False(Shows(world, "CreativeHints"));

            // With no-cost back on and the game's own hammer equipped, the build menu is left to
            // the game's piece selection.
            world.Run("cheat nocost");
            world.Run("craft Hammer");
            world.Run("equip Hammer");
            world.Run("button BuildMenu");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.True(Hud.IsPieceSelectionVisible());
        }

        [Fact]
        public void PagesSwitchAndTheCreativePageComesBackWithTabSearchAndScroll()
        {
            using TestWorld world = new TestWorld();
            // The seventy copies named Extra are added before the menu first opens. The search
            // "Extra" then gives exactly 70 results and enough rows to scroll.
            AddItems(world, 70);
            TakeHammer(world);
            world.Run("button BuildMenu");
            world.Run("click TabMaterials");
            world.Run("type Search Extra");
            // After scrolling by -150 the content's y position is positive. That value is kept and
            // compared after the page switches.
            world.Run("scroll GridFrame -150");
            ScrollRect grid = world.Session.FindUi("GridFrame").GetComponent<ScrollRect>();
            float scroll = grid.content.anchoredPosition.y;
            Assert.True(scroll > 0f);

            // The Player page hides the counter. Each page's title object shows which page is
            // active.
            world.Run("click PagePlayer");
            Assert.True(Shows(world, "GodTitle"));
            Assert.False(Shows(world, "Counter"));
            Assert.Equal(UiKit.Gold, LabelColor(world, "PagePlayer"));
            world.Run("click PageWorld");
            Assert.True(Shows(world, "TimeLockedTitle"));
            Assert.False(Shows(world, "GodTitle"));

            // Back on the creative page, the search text, result count, selected tab and scroll
            // position must be unchanged, and the page buttons' colors must follow the active
            // page.
            world.Run("click PageCreative");
            string ui = world.Run("ui");
            Assert.Contains("[Text] Extra", ui);
            Assert.Contains("[Counter] 70 " + Lang.Get("results"), ui);
            Assert.DoesNotContain("[TimeLockedTitle]", ui);
            Assert.Equal(UiKit.Gold, LabelColor(world, "TabMaterials"));
            Assert.Equal(UiKit.TextColor, LabelColor(world, "PageWorld"));
            Assert.Equal(scroll, grid.content.anchoredPosition.y);
            // Closing and reopening also keep the scroll position.
            world.Run("click Close");
            world.Run("button BuildMenu");
            Assert.Equal(scroll, grid.content.anchoredPosition.y);
        }

        [Fact]
        public void TheCloseButtonEscapeInTheSearchAndTheInventoryClosingCloseAndReopeningKeepsTheState()
        {
            using TestWorld world = new TestWorld();
            TakeHammer(world);
            world.Run("button BuildMenu");
            world.Run("click TabMaterials");
            world.Run("type Search o");

            // Close shuts both the menu and the inventory it sits over, and the hints return.
            world.Run("click Close");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.False(InventoryGui.IsVisible());
            Assert.True(Shows(world, "CreativeHints"));

            // Reopened, the search field has the focus again: Escape there closes everything.
            world.Run("button BuildMenu");
            Assert.True(CreativeMenuUI.IsTyping);
            Assert.Contains("[Text] o", world.Run("ui"));
            world.Run("key Escape");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.False(InventoryGui.IsVisible());

            // Focus on a page tab: the Inventory key closes the inventory, and the menu with it.
            world.Run("button BuildMenu");
            // The page tab now has the focus, so the Inventory button is not typed into the search
            // field.
            world.Run("click PagePlayer");
            world.Run("button Inventory");
            Assert.False(CreativeMenuUI.IsOpen);
            Assert.False(InventoryGui.IsVisible());

            // Reopening returns to the Player page that was left open, while the creative page
            // keeps its search and tab.
            world.Run("button BuildMenu");
            Assert.True(Shows(world, "GodTitle"));
            world.Run("click PageCreative");
            Assert.Contains("[Text] o", world.Run("ui"));
            Assert.Equal(UiKit.Gold, LabelColor(world, "TabMaterials"));
        }

        [Fact]
        public void TheQuickBarShowsWithTheHammerOnlyWhileTheMenuIsClosed()
        {
            using TestWorld world = new TestWorld();
            world.Run("cheat nocost");
            world.Run("craft CreativeHammer");
            // Crafting alone shows no hints. They appear only once the hammer is equipped.
            Assert.False(Shows(world, "CreativeHints"));
            world.Run("equip CreativeHammer");
            string ui = world.Run("ui");
            // The hint shows the key bound to BuildMenu, read from Localization's bound key
            // string.
            Assert.Contains("[CreativeHints] [" + Localization.instance.GetBoundKeyString("BuildMenu", true) + "] " + Lang.Get("hint_menu"), ui);
            Assert.Contains("[1-8] " + Lang.Get("hint_hotbar"), ui);
            GameObject bar = world.Session.FindUi("CreativeHotbarHud");
            // The bar has eight slot children, matching the keys 1 to 8.
            Assert.Equal(8, bar.transform.childCount);

            world.Run("button BuildMenu");
            Assert.False(bar.activeInHierarchy);
            world.Run("click Close");
            Assert.True(bar.activeInHierarchy);
            // Equipping the already equipped hammer unequips it, which hides both the bar and the
            // hints.
            world.Run("equip CreativeHammer");
            Assert.False(bar.activeInHierarchy);
            Assert.False(Shows(world, "CreativeHints"));
        }

        [Fact]
        public void TheStatusLineListsTheTogglesUnderTheMinimapAndGoesWithShowStatusOff()
        {
            using TestWorld world = new TestWorld();
            // Before the hammer is taken there is no status line.
            Assert.False(Shows(world, "CreativeStatus"));
            TakeHammer(world);
            string off = Lang.Get("switch_off");
            string[] lines = { "god", "ghost", "fly", "map_teleport", "free_camera" };
            // All five toggles are listed as off, one per line and in this order. Each line is the
            // status_line format filled with the toggle's name and the off word.
            Assert.Contains("[CreativeStatus] " + string.Join("\n", lines.Select(k => string.Format(Lang.Get("status_line"), Lang.Get(k), off))), world.Run("ui"));
            TMP_Text status = world.Session.FindUi("CreativeStatus").GetComponent<TMP_Text>();
            Vector3[] map = new Vector3[4];
            // GetWorldCorners fills the corners as bottom-left, top-left, top-right, bottom-right.
            // map[0] is therefore the minimap's bottom-left and map[3] its bottom-right. The
            // status must sit below that edge and be centered between those two corners to two
            // decimals.
            Minimap.instance.m_smallRoot.GetComponent<RectTransform>().GetWorldCorners(map);
            Assert.True(status.rectTransform.position.y < map[0].y);
            Assert.Equal((map[0].x + map[3].x) / 2f, status.rectTransform.position.x, 2);

            world.Run("button BuildMenu");
            world.Run("click PagePlayer");
            world.Run("click GodSwitch");
            world.Run("click Close");
            // Only god turns on, and the ghost line still follows it directly, so the order holds
            // after a change.
            Assert.Contains(string.Format(Lang.Get("status_line"), Lang.Get("god"), Lang.Get("switch_on")) + "\n"
                + string.Format(Lang.Get("status_line"), Lang.Get("ghost"), off), world.Run("ui"));

            // The ShowStatus config entry hides and shows the line at the next ui listing, without
            // reopening anything.
            world.Run("config UI.ShowStatus false");
            Assert.False(Shows(world, "CreativeStatus"));
            world.Run("config UI.ShowStatus true");
            Assert.True(Shows(world, "CreativeStatus"));
        }

        /// <summary>Adds that many items to ObjectDB, copies of Wood named Extra00..., before the catalog is read.</summary>
        private static void AddItems(TestWorld world, int count)
        {
            GameObject wood = world.Session.ObjectDB.GetItemPrefab("Wood");
            for (int i = 0; i < count; i++)
            {
                // Each copy is instantiated under the Wood prefab's parent. i.ToString("00") pads
                // to two digits, so 70 items are named Extra00 through Extra69.
                GameObject copy = UnityEngine.Object.Instantiate(wood, wood.transform.parent);
                copy.name = "Extra" + i.ToString("00");
                // Adding to m_items is enough for the catalog to list the copies, as the counter
                // of 70 in the page test shows.
                world.Session.ObjectDB.m_items.Add(copy);
            }
        }
    }
}
