/*
 * Drives the creative hammer through a TestWorld with text commands and checks what it leaves in
 * the world. Each test builds a fresh world and usually arms the hammer with Arm, which turns
 * no-cost on, crafts and equips the hammer, opens the menu, searches and presses an entry's
 * button. The test then presses game buttons and inspects the objects that Placed finds, which
 * counts only active objects that have a ZDO. Assertions read ZDO flags, the selected piece's name
 * prefix, the inventory text and the newest message line. Several tests reload an object or start
 * a second world, so results must hold across reloads and across worlds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ValheimCreativeMenu.Tests
{
    /// <summary>The hammer's jobs: placing pieces, plants and decor, removing, undo and redo, compatibility.</summary>
    public class HammerTests
    {
        /// <summary>
        /// Stable hash of the any-biome key. GetStableHashCode gives the same int on every run, so
        /// the test can read the flag back from a placed sapling's ZDO with it.
        /// </summary>
        private static readonly int AnyBiomeKey = "CreativeMenu_anyBiome".GetStableHashCode();

        /// <summary>Gets the Creative Hammer, opens the menu, finds the entry and presses one of its buttons.</summary>
        private static void Arm(TestWorld world, string search, string tab = "TabAll", string button = "Primary")
        {
            // No-cost comes first because the menu tests show the build menu is refused without
            // it. The search narrows the grid before "click Cell" selects an entry. Passing "Cell"
            // as the button clicks the cell twice and presses neither Primary nor Secondary, which
            // lets a test act between selecting and arming.
            world.Run("cheat nocost");
            world.Run("craft CreativeHammer");
            world.Run("equip CreativeHammer");
            world.Run("button BuildMenu");
            world.Run("click " + tab);
            world.Run("click SourceAll");
            world.Run("type Search " + search);
            world.Run("click Cell");
            world.Run("click " + button);
        }

        /// <summary>The live world objects of that prefab (not ghosts, not prefabs).</summary>
        private static List<GameObject> Placed(string prefab)
        {
            // An object without a ZDO, or one that is inactive in the hierarchy, is skipped, so
            // prefabs and placement ghosts are not counted. Matching uses Utils.GetPrefabName
            // rather than the object name, so instantiated clones are still found.
            return Object.FindObjectsOfType<ZNetView>()
                .Where(v => v.GetZDO() != null && v.gameObject.activeInHierarchy && Utils.GetPrefabName(v.gameObject) == prefab)
                .Select(v => v.gameObject).ToList();
        }

        /// <summary>
        /// The messages command prints one message a line with a location prefix such as "Center: "
        /// or "TopLeft: ". Only the last, newest line is returned.
        /// </summary>
        private static string LastMessage(TestWorld world) => world.Run("messages").Split('\n').Last();

        /// <summary>
        /// Creative placement selects a proxy piece whose name starts with
        /// CreativeBuild.ProxyPrefix. A null selection counts as not creative.
        /// </summary>
        private static bool IsCreative(Player player) => player.GetSelectedPiece() != null && player.GetSelectedPiece().name.StartsWith(CreativeBuild.ProxyPrefix);

        [Fact]
        public void PlacesTheRealPieceForFreeAndKeepsTheProxySelected()
        {
            using var world = new TestWorld();
            Arm(world, "wood_wall");
            Player player = world.Session.Player;

            // Arming must close the inventory, select the proxy and give a ghost that may be
            // placed.
            Assert.False(InventoryGui.IsVisible());
            Assert.True(IsCreative(player));
            Assert.True(player.IsPlacementGhostValid());
            // The ghost's position is read before the press so that the wall can be compared with
            // where the ghost stood.
            Vector3 ghost = player.GetPlacementGhost().transform.position;
            world.Run("button Attack");
            GameObject wall = Assert.Single(Placed("wood_wall"));
            Assert.Equal(ghost, wall.transform.position);
            // Only the equipped hammer is left in the inventory, so the placement neither took
            // items nor left any behind.
            Assert.Equal("CreativeHammer x1 q1 v0 equipped", world.Run("inventory"));

            // A second press after the move must add a second wall, and the proxy must still be
            // selected, so placing can be repeated without re-arming.
            world.Run("move 0 0 0 90");
            world.Run("button Attack");
            Assert.Equal(2, Placed("wood_wall").Count);
            Assert.True(IsCreative(player));
        }

        [Fact]
        public void GhostOverridesTheGameRulesButNotForeignWardsOrNoBuildLocations()
        {
            using var world = new TestWorld();
            // The spawned floor gives the stone wall something other than bare ground to stand on.
            world.Run("spawn wood_floor 0 0 3");
            Arm(world, "stone_wall_2x1", "TabPieces");
            Player player = world.Session.Player;

            // The stone wall needs the ground; here it stands on a floor.
            Assert.True(player.IsPlacementGhostValid());
            world.Run("button Attack");
            Assert.Single(Placed("stone_wall_2x1"));

            // A ward owned by another player near the next spot must report PrivateZone, and the
            // press that follows must place nothing.
            world.Run("ward 0 0 40 other");
            world.Run("move 0 0 30 0");
            Assert.Equal(Player.PlacementStatus.PrivateZone, player.GetPlacementStatus());
            world.Run("button Attack");
            // A no-build location likewise reports NoBuildZone. The single wall counted afterwards
            // proves that neither blocked press placed anything.
            world.Run("nobuild 0 0 -60");
            world.Run("move 0 0 -55 0");
            Assert.Equal(Player.PlacementStatus.NoBuildZone, player.GetPlacementStatus());
            world.Run("button Attack");
            Assert.Single(Placed("stone_wall_2x1"));
        }

        [Fact]
        public void WithoutTheHammerInTheInventoryNothingIsArmed()
        {
            using var world = new TestWorld();
            Arm(world, "wood_wall", button: "Cell");
            Player player = world.Session.Player;
            // The hammer is taken away after the entry is selected but before a button is pressed,
            // so the check runs when arming, not when the menu opens.
            player.GetInventory().RemoveItem(CreativeHammer.FindInInventory(player));

            world.Run("click Primary");
            // The refusal appears as a centered message, and the proxy is not selected.
            Assert.Equal("Center: " + Lang.Get("need_hammer"), LastMessage(world));
            Assert.False(IsCreative(player));
        }

        [Fact]
        public void NatureBushIsPlacedRipeWithoutAnyAddOnMark()
        {
            using var world = new TestWorld();
            // "Rasp" is a search prefix that finds the raspberry bush on the nature tab.
            Arm(world, "Rasp", "TabNature");
            world.Run("button Attack");

            Pickable bush = Assert.Single(Placed("Pickable_RaspberryBush")).GetComponent<Pickable>();
            Assert.True(bush.CanBePicked());
            // The add-on is never loaded here with the addon command, so the ZDO must not hold its
            // planted key at all.
            Assert.False(bush.GetComponent<ZNetView>().GetZDO().Has(Groundwork.CultivationSystem.PlantedKey));
            // Equipping the equipped hammer again unequips it, as the quick-bar test shows, so Use
            // picks normally. Getting three raspberries confirms the bush was placed ripe.
            world.Run("equip CreativeHammer");
            world.Run("move 0 0 0 0 25");
            world.Run("button Use");
            Assert.Contains("Raspberry x3", world.Run("inventory"));
        }

        [Fact]
        public void MaterialWorldPlantIsPlacedRipe()
        {
            using var world = new TestWorld();
            Arm(world, "Stone", "TabMaterials");
            world.Run("button Attack");

            // Pickables that have a ZDO are world instances. The single one found is the plant
            // placed from the Stone entry.
            Pickable plant = Object.FindObjectsOfType<Pickable>().Single(p => p.GetComponent<ZNetView>().GetZDO() != null);
            Assert.Equal("Stone", plant.m_itemPrefab.name);
            Assert.True(plant.CanBePicked());
        }

        [Fact]
        public void PlacedPlantGrowsOutsideItsBiomeAlsoAfterReload()
        {
            using var world = new TestWorld();
            // The spawned sapling was not placed with the hammer, so it acts as the control plant
            // in the same spot.
            world.Run("move 100 0 0 0 25");
            world.Run("spawn sapling_carrot 103 0 -3");
            Arm(world, "sapling", "TabPieces");
            world.Run("button Attack");

            List<GameObject> saplings = Placed("sapling_carrot");
            // The control was spawned at negative z, and the sign of z tells the two saplings
            // apart.
            Plant plain = saplings.Single(s => s.transform.position.z < 0).GetComponent<Plant>();
            GameObject placed = saplings.Single(s => s.transform.position.z > 0);
            Assert.True(placed.GetComponent<ZNetView>().GetZDO().GetBool(AnyBiomeKey, false));
            // After the wait the control reports WrongBiome, while the sapling that has the
            // any-biome flag is Healthy.
            world.Run("wait 1.5");
            Assert.Equal(Plant.Status.WrongBiome, plain.GetStatus());
            Assert.Equal(Plant.Status.Healthy, placed.GetComponent<Plant>().GetStatus());

            // After the reload command the look output must still read Healthy, so the flag stored
            // in the ZDO has to carry across the reload.
            world.Run("reload sapling_carrot");
            world.Run("wait 1.5");
            Assert.Equal("sapling_carrot(Clone): $piece_sapling_carrot (Healthy)", world.Run("look"));
        }

        [Fact]
        public void ItemPlacedAsDecorIsFrozenAlsoAfterReload()
        {
            using var world = new TestWorld();
            world.Run("move 0 0 0 0 25");
            // Secondary places the item as decor rather than as a loose drop.
            Arm(world, "TrophyBoar", button: "Secondary");
            world.Run("button Attack");
            ItemDrop drop = Assert.Single(Placed("TrophyBoar")).GetComponent<ItemDrop>();
            // This short despawn time would remove an ordinary drop during the two-second wait.
            // Decor must outlast it.
            drop.m_despawnTime = 0.5f;

            // With the hammer unequipped, Use tries to pick the trophy up, and the inventory must
            // not gain it.
            world.Run("equip CreativeHammer");
            world.Run("button Use");
            world.Run("wait 2");
            Assert.DoesNotContain("TrophyBoar", world.Run("inventory"));
            // Unity's overloaded null check makes a destroyed object fail drop != null. A drop
            // with no Rigidbody is not moved by physics.
            Assert.True(drop != null && drop.GetComponent<Rigidbody>() == null);
            Assert.EndsWith(Lang.Get("decor_remove"), world.Run("look"));

            // After the reload, the new instance must again lack a Rigidbody, refuse pickup and
            // show the remove hint, so the decor state has to be restored from what the object
            // saved.
            world.Run("reload TrophyBoar");
            drop = Assert.Single(Placed("TrophyBoar")).GetComponent<ItemDrop>();
            Assert.True(drop.GetComponent<Rigidbody>() == null);
            Assert.False(drop.CanPickup());
            Assert.EndsWith(Lang.Get("decor_remove"), world.Run("look"));
        }

        [Fact]
        public void QuickBarItemIsPlacedAsDecor()
        {
            using var world = new TestWorld();
            Arm(world, "TrophyNeck", button: "Cell");
            // The entry is dragged to quick-bar slot 1, the menu is closed with Escape and key 1
            // selects that slot. Placing from the quick bar must still produce decor.
            world.Run("drag Cell -> Slot1");
            world.Run("key Escape");
            world.Run("key Alpha1");
            world.Run("button Attack");

            Assert.True(CreativeDecor.IsDecor(Assert.Single(Placed("TrophyNeck")).GetComponent<ItemDrop>()));
        }

        [Fact]
        public void RemoveTakesOnlyCreativeDecorWhereThePlayerHasAccess()
        {
            using var world = new TestWorld();
            world.Run("move 0 0 0 0 25");
            Arm(world, "TrophyBoar", button: "Secondary");
            world.Run("button Attack");
            // Remove takes away the decor that was just placed.
            world.Run("button Remove");
            Assert.Empty(Placed("TrophyBoar"));

            // A second trophy is placed and a plain Stone is spawned beside it. After the move,
            // Remove must leave the Stone because it is not creative decor.
            world.Run("button Attack");
            world.Run("spawn Stone 3 0 0");
            world.Run("move 0 0 0 90 25");
            world.Run("button Remove");
            Assert.Single(Placed("Stone"));

            // With another player's ward near the trophy, the player lacks access there, so Remove
            // must leave the trophy as well.
            world.Run("ward 0 0 -20 other");
            world.Run("move 0 0 0 0 25");
            world.Run("button Remove");
            Assert.Single(Placed("TrophyBoar"));
        }

        [Fact]
        public void RemovingAPieceWithTheCreativeTableIsRecorded()
        {
            using var world = new TestWorld();
            world.Run("spawn wood_wall 0 0 3");
            // Any entry arms the creative table. The wall it removes was spawned by command, not
            // placed with the hammer.
            Arm(world, "piece_stool");
            world.Run("button Remove");
            Assert.Empty(Placed("wood_wall"));

            // Undo puts the wall back at (0, 0, 3), so removals of pieces that were not placed
            // with the hammer are recorded too.
            world.Run("key LeftControl+Z");
            Assert.Equal(new Vector3(0f, 0f, 3f), Assert.Single(Placed("wood_wall")).transform.position);
        }

        [Fact]
        public void UndoAndRedoFollowTheNewestActionWithTheirMessages()
        {
            using var world = new TestWorld();
            Arm(world, "wood_wall");
            // With nothing done yet, both undo and redo report empty, each as a top-left message.
            world.Run("key LeftControl+Z");
            Assert.Equal("TopLeft: " + Lang.Get("undo_empty"), LastMessage(world));
            world.Run("key LeftControl+Y");
            Assert.Equal("TopLeft: " + Lang.Get("redo_empty"), LastMessage(world));

            // A placement can be undone and redone, and each step shows its own message.
            world.Run("button Attack");
            world.Run("key LeftControl+Z");
            Assert.Empty(Placed("wood_wall"));
            Assert.Equal("TopLeft: " + Lang.Get("undo_done"), LastMessage(world));
            world.Run("key LeftControl+Y");
            Assert.Single(Placed("wood_wall"));
            Assert.Equal("TopLeft: " + Lang.Get("redo_done"), LastMessage(world));

            // A new action clears what could be redone.
            world.Run("key LeftControl+Z");
            world.Run("button Attack");
            world.Run("key LeftControl+Y");
            Assert.Equal("TopLeft: " + Lang.Get("redo_empty"), LastMessage(world));
        }

        [Fact]
        public void HistoryIsCappedAndANewNetworkClearsIt()
        {
            using (var world = new TestWorld())
            {
                // With a history size of 1, trace the steps: two walls are placed and the first
                // undo removes the second. The second undo finds nothing because the first wall
                // fell out of the history. Remove then takes that first wall, and no wall is left.
                CreativeMenuPlugin.HistorySize.Value = 1;
                Arm(world, "wood_wall");
                world.Run("button Attack");
                world.Run("move 0 0 0 90");
                world.Run("button Attack");
                world.Run("key LeftControl+Z");
                world.Run("key LeftControl+Z");
                Assert.Equal("TopLeft: " + Lang.Get("undo_empty"), LastMessage(world));
                world.Run("move 0 0 0 0");
                world.Run("button Remove");
                Assert.Empty(Placed("wood_wall"));
            }
            // A second world starts a new network. Undo must find nothing from the earlier world,
            // and the wall removed there must not come back.
            using (var world = new TestWorld())
            {
                Arm(world, "wood_wall");
                world.Run("key LeftControl+Z");
                Assert.Equal("TopLeft: " + Lang.Get("undo_empty"), LastMessage(world));
                Assert.Empty(Placed("wood_wall"));
            }
        }

        [Fact]
        public void LosingAccessWhileArmedPutsTheHammersTableBack()
        {
            using var world = new TestWorld();
            Arm(world, "wood_wall");
            Player player = world.Session.Player;
            // Running the cheat again turns no-cost off, the same toggle the menu tests rely on.
            // One frame lets the change take effect.
            world.Run("cheat nocost");
            world.Run("frame");

            Assert.False(IsCreative(player));
            // The player's build table must be the very object from the hammer's shared data,
            // compared by reference.
            Assert.Same(CreativeHammer.GetRightItem(player).m_shared.m_buildPieces, player.GetBuildPieces());
        }

        [Fact]
        public void CreativePieceIsPlacedWhenAnotherPlugInSkipsPlacement()
        {
            using var world = new TestWorld();
            // The addon command loads a plug-in that skips the game's placement. The creative wall
            // must still appear.
            world.Run("addon skipplace");
            Arm(world, "wood_wall");
            world.Run("button Attack");

            Assert.Single(Placed("wood_wall"));
        }

        [Fact]
        public void PlantingMarkOfTheAddOnIsClearedOnCreativePlants()
        {
            // The add-on's key is looked up once per process; an earlier test may have looked before it loaded.
            typeof(ModCompat).GetField("_groundworkChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            using var world = new TestWorld();
            world.Run("addon groundwork");
            // The bush spawned by command is the control, and the add-on marks it as planted. The
            // creative bush, at positive z, must carry the key as false.
            world.Run("spawn Pickable_RaspberryBush 0 0 -3");
            Arm(world, "Rasp", "TabNature");
            world.Run("button Attack");

            List<GameObject> bushes = Placed("Pickable_RaspberryBush");
            ZDO plain = bushes.Single(b => b.transform.position.z < 0).GetComponent<ZNetView>().GetZDO();
            GameObject placed = bushes.Single(b => b.transform.position.z > 0);
            // A default of false makes a missing key fail here, so the control really has the
            // mark.
            Assert.True(plain.GetBool(Groundwork.CultivationSystem.PlantedKey, false));
            // A default of true makes a missing key fail too, so the key must be present and
            // written as false, not merely absent.
            Assert.False(placed.GetComponent<ZNetView>().GetZDO().GetBool(Groundwork.CultivationSystem.PlantedKey, true));
            Assert.True(placed.GetComponent<Pickable>().CanBePicked());
        }
    }
}
