/*
 * Carries out what the menu asks for. Activate checks Access, records the entry as recent, then
 * branches on the entry's kind. Pieces go to CreativeBuild's hammer placement, and creatures are
 * spawned in front of the player. Items are placed as decor, built in place from their world
 * prefab, or added to the inventory, alone or with their whole set. ActionOptions carries the
 * interface's choices, and Activate's bool tells the caller whether build mode has started.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Options chosen in the interface for an action.
    /// </summary>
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
        /// Fields not set stay at their defaults, so UseMaxStack, Tamed, ToInventory, WholeSet and
        /// PlaceAsDecor are all false.
        /// </summary>
        public static ActionOptions Quick()
        {
            return new ActionOptions { Quantity = 1, Quality = 1, Variant = 0, Level = 1 };
        }
    }

    /// <summary>
    /// The actions triggered by the interface.
    /// </summary>
    internal static class CreativeActions
    {
        /// <summary>Performs the main action of an entry. Returns true when build mode has
        /// started.</summary>
        internal static bool Activate(CatalogEntry entry, ActionOptions options)
        {
            Player player = Player.m_localPlayer;
            if (player == null || entry == null || entry.Prefab == null)
            {
                return false;
            }

            Access.Denial denied = Access.Check();
            if (denied != Access.Denial.None)
            {
                player.Message(MessageHud.MessageType.Center, Access.DenialMessage(denied));
                return false;
            }

            // Recorded before the kind is handled, so an entry counts as recent even if placing or
            // giving fails afterwards.
            UserData.PushRecent(entry.PrefabName);

            switch (entry.Kind)
            {
                case EntryKind.Piece:
                    return CreativeBuild.Start(player, entry.Prefab, entry.DisplayName, entry.Icon);

                case EntryKind.Creature:
                    SpawnCreatures(player, entry, options);
                    return false;
            }

            // Items: either decorate with the item itself, build it in place, take the loose
            // item, or take the whole set.
            if (options.PlaceAsDecor)
            {
                return StartPlacing(player, entry);
            }

            // If build mode cannot start, for example without a hammer, control falls through to
            // giving the item instead.
            if (entry.WorldPrefab != null && !options.ToInventory)
            {
                if (CreativeBuild.Start(player, entry.WorldPrefab, entry.DisplayName, entry.Icon))
                {
                    return true;
                }
            }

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

        /// <summary>Starts placing any prefab as decoration, regardless of its kind. The world
        /// prefab is preferred when there is one.</summary>
        internal static bool StartPlacing(Player player, CatalogEntry entry)
        {
            GameObject target = entry.WorldPrefab != null ? entry.WorldPrefab : entry.Prefab;
            return CreativeBuild.Start(player, target, entry.DisplayName, entry.Icon);
        }

        private static int GiveItem(Player player, CatalogEntry entry, ActionOptions options, bool notify)
        {
            Inventory inventory = player.GetInventory();
            // Quantity is clamped to 1..9999, unless max stack is chosen, in which case exactly
            // one full stack is given.
            int quantity = options.UseMaxStack ? entry.MaxStack : Mathf.Clamp(options.Quantity, 1, 9999);
            int quality = Mathf.Clamp(options.Quality, 1, entry.MaxQuality);
            // Example: an entry with 3 variants accepts 0..2, so a request for 5 becomes 2.
            int variant = Mathf.Clamp(options.Variant, 0, entry.Variants - 1);

            int added = 0;
            while (added < quantity)
            {
                // Items are added one stack at a time; quantity 250 with MaxStack 100 adds 100,
                // 100, then 50. A null result from AddItem stops the loop, so added counts only
                // the batches that returned an item.
                int batch = Mathf.Min(quantity - added, entry.MaxStack);
                ItemDrop.ItemData data = inventory.AddItem(entry.PrefabName, batch, quality, variant, 0L, string.Empty, true, false);
                if (data == null)
                {
                    break;
                }

                added += batch;
            }

            // With notify false, as GiveSet uses it, the caller does the reporting instead.
            if (notify)
            {
                if (added > 0)
                {
                    player.Message(MessageHud.MessageType.TopLeft, "+" + added + " " + entry.DisplayName, 0, entry.Icon);
                }
                if (added < quantity)
                {
                    player.Message(MessageHud.MessageType.Center, Lang.Get("inventory_full"));
                }
            }

            return added;
        }

        private static void GiveSet(Player player, CatalogEntry entry, ActionOptions options)
        {
            List<CatalogEntry> parts = new List<CatalogEntry>();
            foreach (CatalogEntry candidate in CreativeCatalog.GetAll())
            {
                // Set membership is equal SetName among item entries, so the clicked entry itself
                // is part of the set.
                if (candidate.Kind == EntryKind.Item && candidate.SetName == entry.SetName)
                {
                    parts.Add(candidate);
                }
            }

            // Each piece of the set is given once regardless of the chosen quantity, while quality
            // and variant carry over.
            ActionOptions partOptions = options;
            partOptions.Quantity = 1;
            partOptions.UseMaxStack = false;

            int given = 0;
            foreach (CatalogEntry part in parts)
            {
                if (GiveItem(player, part, partOptions, false) > 0)
                {
                    given += 1;
                }
            }

            // Reports pieces given against the set's size, for example 3 of 4 when the inventory
            // filled before the last piece.
            player.Message(MessageHud.MessageType.TopLeft,
                string.Format(Lang.Get("set_given"), given, parts.Count));

            if (given < parts.Count)
            {
                player.Message(MessageHud.MessageType.Center, Lang.Get("inventory_full"));
            }
        }

        /// <summary>Empties the backpack. Equipped pieces and the hammer stay.</summary>
        internal static void ClearInventory(Player player)
        {
            Inventory inventory = player.GetInventory();
            // Items are collected first and removed afterwards, so the inventory is not changed
            // while GetAllItems is being enumerated.
            List<ItemDrop.ItemData> removed = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (!item.m_equipped && !CreativeHammer.IsCreativeHammer(item))
                {
                    removed.Add(item);
                }
            }

            foreach (ItemDrop.ItemData item in removed)
            {
                inventory.RemoveItem(item);
            }

            player.Message(MessageHud.MessageType.TopLeft,
                string.Format(Lang.Get("inventory_cleared"), removed.Count));
        }

        private static void SpawnCreatures(Player player, CatalogEntry entry, ActionOptions options)
        {
            int max = Mathf.Max(1, CreativeMenuPlugin.MaxSpawnCount.Value);
            // The count is clamped between 1 and the configured maximum, itself at least 1, and
            // max stack means spawning the maximum. Example: with a maximum of 10, a quantity of
            // 25 spawns 10.
            int amount = Mathf.Clamp(options.UseMaxStack ? max : options.Quantity, 1, max);
            // Levels are kept between 1 and 7; level 1 leaves the creature's own level untouched.
            int level = Mathf.Clamp(options.Level, 1, 7);

            // Spawned in a small cluster just in front of the player, facing back at them.
            Vector3 origin = PointInFront(player, 4f);
            Quaternion rotation = Quaternion.LookRotation(-player.transform.forward);

            for (int index = 0; index < amount; index++)
            {
                Vector3 jitter = Vector3.zero;
                // The first creature lands exactly on the origin, and the others are scattered
                // within 2.5 m and raised 0.5 m.
                if (index > 0)
                {
                    Vector2 circle = Random.insideUnitCircle * 2.5f;
                    jitter = new Vector3(circle.x, 0.5f, circle.y);
                }

                GameObject spawned = Object.Instantiate(entry.Prefab, origin + jitter, rotation);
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
                        // Tame is called by name through Traverse; creatures without a Tameable
                        // are spawned untamed.
                        Traverse.Create(tameable).Method("Tame").GetValue();
                    }
                }
            }

            player.Message(MessageHud.MessageType.TopLeft, amount + " x " + entry.DisplayName, 0, entry.Icon);
        }

        /// <summary>A spot a few metres in front of the player, settled on the ground.</summary>
        private static Vector3 PointInFront(Player player, float distance)
        {
            Vector3 aim = player.transform.position + player.transform.forward * distance;
            // Only these layers count as ground for the downward ray.
            int ground = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "Default_small");

            // Casts 12 m down from 4 m above the aim point, so ground from 4 m above to 8 m below
            // it is found. The hit is then lifted 0.1 m.
            if (Physics.Raycast(aim + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 12f, ground))
            {
                return hit.point + Vector3.up * 0.1f;
            }

            // With no ground hit, the point is simply raised 0.5 m above the aim point.
            return aim + Vector3.up * 0.5f;
        }
    }
}
