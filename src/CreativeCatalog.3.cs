/*
 * Defines the catalogue's data. Category gives the broad groups, and EntryKind decides how
 * CreativeActions handles an entry. CatalogEntry holds the prefab, display data and item limits
 * for one entry. VanillaRegistry remembers the prefab names seen in a snapshot, and names outside
 * it count as coming from another mod.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>Broad groups of the catalogue.</summary>
    internal enum Category
    {
        Equipment,
        Food,
        Materials,
        World,
        Buildables,
        Creatures,
        Minions,
        Other
    }

    /// <summary>
    /// One catalogue entry.
    /// </summary>
    internal sealed class CatalogEntry
    {
        public EntryKind Kind;
        public Category Category;
        public GameObject Prefab;

        /// <summary>Stable identifier: the prefab name.</summary>
        public string PrefabName;

        public string DisplayName;
        public string Description;
        public Sprite Icon;

        /// <summary>For items that can be built in place, the object that gets built.</summary>
        public GameObject WorldPrefab;

        /// <summary>
        /// Defaults of 1 keep GiveItem's clamps valid: quality 1..1, variant 0..0 and batches of
        /// one.
        /// </summary>
        public int MaxStack = 1;
        public int MaxQuality = 1;
        public int Variants = 1;

        public string SetName = string.Empty;
        public string Dlc = string.Empty;
        public bool DlcOwned = true;
        public bool IsVanilla = true;

        /// <summary>Normalised name used by the search box.</summary>
        public string SearchKey;

        /// <summary>
        /// An empty SetName means the entry has no set.
        /// </summary>
        public bool HasSet => SetName.Length > 0;

        /// <summary>
        /// True for pieces and for items that have a world prefab to build.
        /// </summary>
        public bool PlacesWithHammer => Kind == EntryKind.Piece || WorldPrefab != null;
    }

    /// <summary>
    /// Keeps track of which prefabs the vanilla game knows about, so everything else can be
    /// coloured as "from another mod".
    /// </summary>
    internal static class VanillaRegistry
    {
        private static readonly HashSet<string> Names = new HashSet<string>();

        internal static void Snapshot(IEnumerable<GameObject> prefabs)
        {
            if (prefabs == null)
            {
                return;
            }

            foreach (GameObject prefab in prefabs)
            {
                if (prefab != null)
                {
                    Names.Add(prefab.name);
                }
            }
        }

        internal static bool IsVanilla(string prefabName)
        {
            // Before any snapshot every name counts as vanilla; afterwards only names seen in a
            // snapshot do. Snapshot only adds names, so calling it twice merges both lists.
            return Names.Count == 0 || Names.Contains(prefabName);
        }
    }
}
