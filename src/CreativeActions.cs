/*
 * Carries out a catalog selection for the local player. Activate rechecks access, records the
 * entry as recent, then branches by entry kind: it starts placement through CreativeBuild, spawns
 * creatures in front of the player, or gives items singly or as a whole set. It returns true only
 * when a placement was started. GiveSet reuses GiveItem for each piece with its messages turned
 * off and reports one combined count. ClearInventory stands apart and removes every unequipped
 * item except the creative hammer.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    // Comment une entrée du catalogue se donne ou se pose.
    internal struct ActionOptions
    {
        public int Quantity;
        public bool UseMaxStack;
        public int Quality;
        public int Variant;
        public int Level;
        public bool Tamed;
        public bool ToInventory;
        public bool WholeSet;
        public bool PlaceAsDecor;

        /// <summary>
        /// Defaults for a quick action: one item at quality 1, first variant, level 1, with every
        /// flag off.
        /// </summary>
        public static ActionOptions Quick()
        {
            return new ActionOptions {Quantity = 1, Quality = 1, Variant = 0, Level = 1};
        }
    }

    internal static class CreativeActions
    {
        internal static bool Activate(CatalogEntry entry, ActionOptions options)
        {
            Player player = Player.m_localPlayer;
            if (player == null || entry == null || entry.Prefab == null)
            {
                return false;
            }

            // Access is checked on every activation; a denial shows the matching message and
            // nothing else happens.
            Access.Denial denial = Access.Check();
            if (denial != Access.Denial.None)
            {
                player.Message(MessageHud.MessageType.Center, Access.DenialMessage(denial));
                return false;
            }

            // The entry is recorded before the kind switch, so it is listed as recent even when
            // placement fails or the inventory is full.
            UserData.PushRecent(entry.PrefabName);

            switch (entry.Kind)
            {
                case EntryKind.Piece:
                    return CreativeBuild.Start(player, entry.Prefab, entry.DisplayName, entry.Icon);

                case EntryKind.Creature:
                    SpawnCreatures(player, entry, options);
                    // Spawning never leaves a placement running, so the result is false.
                    return false;

                default:
                    if (options.PlaceAsDecor)
                    {
                        return StartPlacing(player, entry);
                    }

                    // An item with a world prefab is placed in the world unless inventory delivery
                    // was asked for; if placement does not start, the code falls through to giving
                    // the item.
                    if (entry.WorldPrefab != null && !options.ToInventory &&
                        CreativeBuild.Start(player, entry.WorldPrefab, entry.DisplayName, entry.Icon))
                    {
                        return true;
                    }

                    // WholeSet is ignored for entries that have no set.
                    if (options.WholeSet && entry.HasSet)
                    {
                        GiveSet(player, entry, options);
                    }
                    else
                    {
                        GiveItem(player, entry, options, true);
                    }

                    return false;
            }
        }

        internal static bool StartPlacing(Player player, CatalogEntry entry)
        {
            // Placing as decor prefers the item's world prefab and falls back to its catalog
            // prefab.
            GameObject prefab = entry.WorldPrefab != null ? entry.WorldPrefab : entry.Prefab;
            return CreativeBuild.Start(player, prefab, entry.DisplayName, entry.Icon);
        }

        // Donne l'objet ; retourne la quantité effectivement donnée.
        private static int GiveItem(Player player, CatalogEntry entry, ActionOptions options, bool notify)
        {
            Inventory inventory = player.GetInventory();
            // UseMaxStack gives exactly one full stack; otherwise the quantity is clamped to
            // 1..9999.
            int amount = options.UseMaxStack ? entry.MaxStack : Mathf.Clamp(options.Quantity, 1, 9999);
            int quality = Mathf.Clamp(options.Quality, 1, entry.MaxQuality);
            // When Variants is 1 the range is 0..0, so any requested variant becomes 0.
            int variant = Mathf.Clamp(options.Variant, 0, entry.Variants - 1);

            int given = 0;
            while (given < amount)
            {
                // Items are added in chunks of at most one stack; for example 250 with a stack
                // size of 100 gives 100, 100, then 50.
                int perStack = Mathf.Min(amount - given, entry.MaxStack);
                ItemDrop.ItemData item = inventory.AddItem(
                    entry.PrefabName, perStack, quality, variant, 0L, string.Empty);
                // A null result ends the loop, and chunks added earlier stay in the inventory.
                if (item == null)
                {
                    break;
                }

                given += perStack;
            }

            if (notify)
            {
                if (given > 0)
                {
                    player.Message(MessageHud.MessageType.TopLeft, "+" + given + " " + entry.DisplayName, 0, entry.Icon);
                }

                // Any shortfall means a chunk was refused, and it is reported as a full inventory.
                if (given < amount)
                {
                    player.Message(MessageHud.MessageType.Center, Lang.Get("inventory_full"));
                }
            }

            return given;
        }

        private static void GiveSet(Player player, CatalogEntry entry, ActionOptions options)
        {
            List<CatalogEntry> pieces = new List<CatalogEntry>();
            foreach (CatalogEntry candidate in CreativeCatalog.GetAll())
            {
                // Set membership is equality of SetName across all Item entries, so the chosen
                // entry is itself one of the pieces.
                if (candidate.Kind == EntryKind.Item && candidate.SetName == entry.SetName)
                {
                    pieces.Add(candidate);
                }
            }

            ActionOptions each = options;
            // Each piece is given once whatever quantity was chosen, while quality and variant
            // carry over and are clamped separately for each piece.
            each.Quantity = 1;
            each.UseMaxStack = false;

            int given = 0;
            foreach (CatalogEntry piece in pieces)
            {
                // A piece counts as soon as any amount was added; for example, 4 of 5 pieces
                // fitting reports 4 of 5 and also shows the full-inventory message.
                given += GiveItem(player, piece, each, false) > 0 ? 1 : 0;
            }

            player.Message(
                MessageHud.MessageType.TopLeft,
                string.Format(Lang.Get("set_given"), given, pieces.Count));

            if (given < pieces.Count)
            {
                player.Message(MessageHud.MessageType.Center, Lang.Get("inventory_full"));
            }
        }

        internal static void ClearInventory(Player player)
        {
            Inventory inventory = player.GetInventory();
            // Items are collected first and removed afterwards, so the inventory's list is not
            // changed while it is being enumerated.
            List<ItemDrop.ItemData> toRemove = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData candidate in inventory.GetAllItems())
            {
                if (candidate.m_equipped || CreativeHammer.IsCreativeHammer(candidate))
                {
                    continue;
                }

                toRemove.Add(candidate);
            }

            foreach (ItemDrop.ItemData item in toRemove)
            {
                inventory.RemoveItem(item);
            }

            player.Message(
                MessageHud.MessageType.TopLeft,
                string.Format(Lang.Get("inventory_cleared"), toRemove.Count));
        }

        private static void SpawnCreatures(Player player, CatalogEntry entry, ActionOptions options)
        {
            // The cap is at least 1, so a zero or negative setting still allows one spawn.
            int cap = Mathf.Max(1, CreativeMenuPlugin.MaxSpawnCount.Value);
            // Example: with a cap of 10, a quantity of 25 spawns 10, and UseMaxStack always spawns
            // the full cap.
            int count = Mathf.Clamp(options.UseMaxStack ? cap : options.Quantity, 1, cap);
            // Level is kept within 1..7, and level 1 skips SetLevel so the prefab keeps its own
            // level.
            int level = Mathf.Clamp(options.Level, 1, CreatureLevels.MaxLevel);
            Vector3 origin = PointInFront(player, 4f);
            // Spawned creatures face back toward the player.
            Quaternion rotation = Quaternion.LookRotation(-player.transform.forward);

            for (int i = 0; i < count; i++)
            {
                Vector3 offset = Vector3.zero;
                // The first creature lands exactly on the origin; the others are scattered within
                // a 2.5 m radius and set 0.5 higher.
                if (i > 0)
                {
                    Vector2 circle = Random.insideUnitCircle * 2.5f;
                    offset = new Vector3(circle.x, 0.5f, circle.y);
                }

                GameObject spawned = Object.Instantiate(entry.Prefab, origin + offset, rotation);
                Character character = spawned.GetComponent<Character>();
                if (character != null && level > 1)
                {
                    character.SetLevel(level);
                }

                if (options.Tamed)
                {
                    Tameable tameable = spawned.GetComponent<Tameable>();
                    if (tameable != null)
                    {
                        Tame(tameable);
                    }
                }
            }

            player.Message(MessageHud.MessageType.TopLeft, count + " x " + entry.DisplayName, 0, entry.Icon);
        }

        // Point à distance frontale, posé sur le sol quand un terrain ciblable
        // est juste devant.
        private static Vector3 PointInFront(Player player, float distance)
        {
            Vector3 origin = player.transform.position + player.transform.forward * distance;
            int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "Default_small");
            RaycastHit hit;
            // The ray starts 4 above the point and reaches 12 down, so it finds surfaces from 4
            // above to 8 below the player's height; a hit point is lifted by 0.1.
            if (Physics.Raycast(origin + Vector3.up * 4f, Vector3.down, out hit, 12f, mask))
            {
                return hit.point + Vector3.up * 0.1f;
            }

            // With no surface found, the point stays at the player's height plus 0.5.
            return origin + Vector3.up * 0.5f;
        }

        /// <summary>
        /// The delegate is built once when the class initialises, so each tame call goes straight
        /// to Tameable's Tame method without a reflection lookup.
        /// </summary>
        internal static readonly System.Action<Tameable> Tame =
            AccessTools.MethodDelegate<System.Action<Tameable>>(
                AccessTools.Method(typeof(Tameable), "Tame"));
    }
}
