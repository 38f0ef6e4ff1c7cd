/*
 * One catalog tile ties a real prefab to its menu label, icon, filter data and ownership flags.
 * VanillaRegistry remembers the prefab names from a snapshot so that names outside it can be told
 * apart as coming from mods.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>Catalogue groups, in sidebar order; Favorites, Recents and All come first.</summary>
    internal enum Category
    {
        Favorites,
        Recents,
        All,
        WeaponsTools,
        Armor,
        Consumables,
        Materials,
        Pieces,
        Nature,
        Creatures,
        Bosses,
        Dlc
    }

    internal enum EntryKind
    {
        /// <summary>An inventory item.</summary>
        Item,
        /// <summary>An object to place in the world.</summary>
        Piece,
        /// <summary>A creature to spawn around the player.</summary>
        Creature
    }

    // One clickable menu tile, backed by a real game prefab. Entries with a WorldPrefab
    // attach that world object when placed.
    internal sealed class CatalogEntry
    {
        public EntryKind Kind;
        public Category Category;
        public GameObject Prefab;          // real game prefab
        /// <summary>
        /// Used as the key of the proxy cache in CreativeBuild.
        /// </summary>
        public string PrefabName;          // prefab.name - the stable identity
        public string DisplayName;
        public string Description;
        public Sprite Icon;
        public GameObject WorldPrefab;     // for world objects: which world prefab to attach

        /// <summary>
        /// Stack, quality and variant counts default to 1.
        /// </summary>
        public int MaxStack = 1;
        public int MaxQuality = 1;
        public int Variants = 1;

        // Build metadata, used by the menu's filter / sort / details controls.
        public string SearchKey;
        public string SetName = "";        // clothing set / collection (empty = miscellaneous)
        /// <summary>
        /// SetName must not be null, since its length is read.
        /// </summary>
        public bool HasSet { get { return SetName.Length > 0; } }
        public string Dlc = "";            // owning DLC name (empty = base game)
        public bool DlcOwned = true;       // player owns the DLC
        public bool IsVanilla = true;      // built into the base game, not provided by a loaded mod
        // Only pieces and world objects can be placed with the construction hammer;
        // everything else is view-only.
        public bool PlacesWithHammer { get { return Kind == EntryKind.Piece || WorldPrefab != null; } }
    }

    // What the game ships out of the box: any prefab name not in the snapshot is treated
    // as a mod's asset. Before a snapshot exists, everything counts as vanilla.
    internal static class VanillaRegistry
    {
        /// <summary>
        /// Filled only by Snapshot and never cleared, so repeated snapshots add their names
        /// together.
        /// </summary>
        private static readonly HashSet<string> Names = new HashSet<string>();

        internal static void Snapshot(IEnumerable<GameObject> prefabs)
        {
            // A null sequence is ignored, null prefabs are skipped and duplicate names collapse
            // into one.
            if (prefabs == null) { return; }
            foreach (GameObject go in prefabs)
            {
                if (go != null) { Names.Add(go.name); }
            }
        }

        internal static bool IsVanilla(string prefabName)
        {
            // With an empty set every name counts as vanilla; after a snapshot holding only A, A
            // is vanilla and B is not.
            return Names.Count == 0 || Names.Contains(prefabName);
        }
    }
}
