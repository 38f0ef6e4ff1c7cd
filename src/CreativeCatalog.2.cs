/*
 * Builds and caches one sorted list of catalogue entries from the item database and the scene's
 * prefabs, and looks entries up by prefab name. GetAll rebuilds the list and its name index when
 * nothing is cached, when the scene instance differs from the one seen at the last build, or when
 * the selected language has changed. Each rebuild bumps Version so callers can tell that their
 * views are stale. Build walks items first, which collects trophy icons before creatures need
 * them, then walks scene prefabs for creatures and building pieces. Every entry passes through
 * Finish for its derived flags and search key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// Catalogue unifié : tout ItemDrop des ObjectDB + créatures + toutes les pièces. Invalidé quand la langue ou la scène change.
    internal static class CreativeCatalog
    {
        /// <summary>
        /// Cached result of the last Build, null until the first GetAll. A rebuild replaces it with
        /// a new list, so a reference taken earlier still holds the old entries.
        /// </summary>
        private static List<CatalogEntry> _entries;
        /// <summary>
        /// Name index filled from _entries in sorted order. When entries of different kinds share a
        /// prefab name, the first one in sort order is kept.
        /// </summary>
        private static Dictionary<string, CatalogEntry> _byPrefab;
        /// <summary>
        /// Scene instance current at the last build, compared by reference, so loading a new scene
        /// forces a rebuild.
        /// </summary>
        private static ZNetScene _scene;
        private static string _language;

        /// <summary>
        /// Rises by one on every rebuild, so the first GetAll takes it from 0 to 1; callers compare
        /// it with their own copy to know when to refresh.
        /// </summary>
        internal static int Version { get; private set; }

        internal static List<CatalogEntry> GetAll()
        {
            // With no Localization instance the language reads as empty, so a later switch to a
            // real language counts as a change and triggers a rebuild.
            string language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : string.Empty;
            if (_entries == null || _scene != ZNetScene.instance || _language != language)
            {
                _entries = Build();
                _byPrefab = new Dictionary<string, CatalogEntry>();
                foreach (CatalogEntry entry in _entries)
                {
                    // Keeps the first entry for a duplicate name rather than letting a later one
                    // overwrite it.
                    if (!_byPrefab.ContainsKey(entry.PrefabName))
                    {
                        _byPrefab[entry.PrefabName] = entry;
                    }
                }
                _scene = ZNetScene.instance;
                _language = language;
                Version++;
            }
            return _entries;
        }

        /// <summary>
        /// Returns null for a null or empty name, or for a name with no entry. It calls GetAll
        /// first so the index matches the current scene and language.
        /// </summary>
        internal static CatalogEntry Find(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }
            GetAll();
            CatalogEntry entry;
            return _byPrefab.TryGetValue(prefabName, out entry) ? entry : null;
        }

        /// <summary>
        /// Returns entries sorted by category and then by display name. Item entries come only from
        /// ObjectDB, creature and piece entries only from ZNetScene, and either source is skipped
        /// when its instance is null.
        /// </summary>
        private static List<CatalogEntry> Build()
        {
            var result = new List<CatalogEntry>();
            // Keys carry a kind prefix ("I:", "C:", "P:"), so one prefab name can be listed once
            // per kind but never twice within a kind.
            var seen = new HashSet<string>();
            var trophyIcons = new Dictionary<string, Sprite>();
            // Computed once up front because Materials items look up their harvestable world
            // prefab in it.
            Dictionary<string, GameObject> worldPrefabs = FindWorldPrefabs();

            // Items de l'ObjectDB : les icônes des trophées sont mémorisées pour les créatures.
            if (ObjectDB.instance != null)
            {
                foreach (GameObject prefab in ObjectDB.instance.m_items)
                {
                    if (prefab == null)
                    {
                        continue;
                    }
                    ItemDrop drop = prefab.GetComponent<ItemDrop>();
                    if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                    {
                        continue;
                    }
                    ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                    Sprite icon = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
                    // Items with no icon are dropped entirely, so they never reach trophyIcons or
                    // the catalogue.
                    if (icon == null || !seen.Add("I:" + prefab.name))
                    {
                        continue;
                    }
                    string itemType = shared.m_itemType.ToString();
                    // The trophy icon is stored under the item's prefab name; FindCreatureIcon
                    // later matches creature drops and names against these keys.
                    if (itemType.StartsWith("Troph"))
                    {
                        trophyIcons[prefab.name] = icon;
                    }
                    string dlc = shared.m_dlc ?? string.Empty;
                    // A DLC tag overrides the item type, so any DLC item goes to Category.Dlc
                    // whatever its type.
                    Category category = dlc.Length > 0 ? Category.Dlc : Categorize(itemType);
                    GameObject world = null;
                    if (category == Category.Materials)
                    {
                        worldPrefabs.TryGetValue(prefab.name, out world); // ressource récoltable correspondante
                    }
                    result.Add(Finish(new CatalogEntry
                    {
                        Kind = EntryKind.Item,
                        Category = category,
                        Prefab = prefab,
                        PrefabName = prefab.name,
                        DisplayName = Loc(shared.m_name, prefab.name),
                        Description = Loc(shared.m_description, string.Empty),
                        Icon = icon,
                        MaxStack = Mathf.Max(1, shared.m_maxStackSize),
                        MaxQuality = Mathf.Max(1, shared.m_maxQuality),
                        Variants = Mathf.Max(1, shared.m_variants),
                        SetName = shared.m_setName ?? string.Empty,
                        Dlc = dlc,
                        WorldPrefab = world
                    }));
                }
            }

            // Créatures : prefabs de jeu, trophée de loot prioritaire pour l'icône.
            if (ZNetScene.instance != null)
            {
                foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
                {
                    if (prefab == null)
                    {
                        continue;
                    }
                    Character character = prefab.GetComponent<Character>();
                    if (character != null)
                    {
                        // The player prefab is excluded both by type and by name.
                        if (character is Player || prefab.name == "Player" || !seen.Add("C:" + prefab.name))
                        {
                            continue;
                        }
                        result.Add(Finish(new CatalogEntry
                        {
                            Kind = EntryKind.Creature,
                            Category = character.m_boss ? Category.Bosses : Category.Creatures,
                            Prefab = prefab,
                            PrefabName = prefab.name,
                            DisplayName = Loc(character.m_name, prefab.name),
                            Description = Lang.Get("health") + " " + character.m_health.ToString("0"),
                            Icon = FindCreatureIcon(prefab, trophyIcons)
                        }));
                        // A prefab with a Character is never also checked as a piece.
                        continue;
                    }
                    Piece piece = prefab.GetComponent<Piece>();
                    // Prefabs that also carry an ItemDrop are left out here, so an object that is
                    // both item and piece is listed only as an item.
                    if (piece != null && piece.m_icon != null && prefab.GetComponent<ItemDrop>() == null && seen.Add("P:" + prefab.name))
                    {
                        string dlc = piece.m_dlc ?? string.Empty;
                        result.Add(Finish(new CatalogEntry
                        {
                            Kind = EntryKind.Piece,
                            Category = dlc.Length > 0 ? Category.Dlc : Category.Building,
                            Prefab = prefab,
                            PrefabName = prefab.name,
                            DisplayName = Loc(piece.m_name, prefab.name),
                            Description = Loc(piece.m_description, string.Empty),
                            Icon = piece.m_icon,
                            Dlc = dlc
                        }));
                    }
                }
            }

            // Ordering follows the Category enum's declared order, then display names compared
            // case-insensitively, so "axe" and "Axe" sort together.
            result.Sort(delegate(CatalogEntry a, CatalogEntry b)
            {
                int byCategory = a.Category.CompareTo(b.Category);
                return byCategory != 0 ? byCategory : string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase);
            });
            CreativeMenuPlugin.Log.LogInfo("Catalogue créatif : " + result.Count + " entrées.");
            return result;
        }

        /// <summary>
        /// Fills the derived fields. DlcOwned is true when there is no DLC tag or no DLCMan
        /// instance. SearchKey joins display and prefab names in lower case, e.g. "Wood" and "Wood"
        /// give "wood wood".
        /// </summary>
        private static CatalogEntry Finish(CatalogEntry entry)
        {
            entry.IsVanilla = VanillaRegistry.IsVanilla(entry.PrefabName);
            entry.DlcOwned = entry.Dlc.Length == 0 || DLCMan.instance == null || DLCMan.instance.IsDLCInstalled(entry.Dlc);
            entry.SearchKey = (entry.DisplayName + " " + entry.PrefabName).ToLowerInvariant();
            return entry;
        }

        /// <summary>
        /// Maps the item type's enum name to a category. Any name not listed, trophies included,
        /// falls to Materials.
        /// </summary>
        private static Category Categorize(string itemType)
        {
            switch (itemType)
            {
                case "OneHandedWeapon":
                case "TwoHandedWeapon":
                case "TwoHandedWeaponLeft":
                case "Bow":
                case "Torch":
                case "Tool":
                case "Ammo":
                case "AmmoNonEquipable":
                case "Attach_Atgeir":
                    return Category.WeaponsTools;
                case "Chest":
                case "Hands":
                case "Legs":
                case "Customization":
                case "Shield":
                case "Helmet":
                case "Shoulder":
                case "Utility":
                case "Trinket":
                    return Category.Armor;
                case "Consumable":
                    return Category.Consumables;
                default:
                    return Category.Materials;
            }
        }

        /// Mapping item → ressource du monde via le loot des Pickable.
        private static Dictionary<string, GameObject> FindWorldPrefabs()
        {
            // Keys are the names of the items a Pickable yields, and values are the Pickable
            // prefabs; the map is empty when there is no ZNetScene.
            var map = new Dictionary<string, GameObject>();
            if (ZNetScene.instance == null)
            {
                return map;
            }
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }
                Pickable pick = prefab.GetComponent<Pickable>();
                if (pick == null || pick.m_itemPrefab == null)
                {
                    continue;
                }
                string item = pick.m_itemPrefab.name;
                GameObject held;
                // A held prefab is replaced only by one whose name starts with "Pickable_". If
                // "Bush" comes first and "Pickable_Bush" second, the latter wins; in the reverse
                // order the first "Pickable_" prefab is kept.
                if (!map.TryGetValue(item, out held) || (!held.name.StartsWith("Pickable_") && prefab.name.StartsWith("Pickable_")))
                {
                    map[item] = prefab; // préfère les prefabs "Pickable_"
                }
            }
            return map;
        }

        /// <summary>
        /// Tries three sources in order: a trophy named in the creature's drop table, then a trophy
        /// whose stripped name equals the creature's, then the longest trophy name that prefixes
        /// the creature's name, tinted. It returns null when none matches.
        /// </summary>
        private static Sprite FindCreatureIcon(GameObject creature, Dictionary<string, Sprite> trophyIcons)
        {
            Sprite sprite;
            CharacterDrop drop = creature.GetComponent<CharacterDrop>();
            if (drop != null && drop.m_drops != null)
            {
                foreach (CharacterDrop.Drop d in drop.m_drops)
                {
                    if (d != null && d.m_prefab != null && trophyIcons.TryGetValue(d.m_prefab.name, out sprite))
                    {
                        return sprite;
                    }
                }
            }
            // Normalization drops underscores and spaces and lowercases, e.g. "Greydwarf_Elite"
            // becomes "greydwarfelite".
            string name = Normalize(creature.name);
            var byTrophy = new Dictionary<string, Sprite>();
            foreach (KeyValuePair<string, Sprite> pair in trophyIcons)
            {
                string key = Normalize(pair.Key);
                if (key.StartsWith("trophy"))
                {
                    // Strips the "trophy" prefix, so "Trophy_Greydwarf" normalizes to
                    // "trophygreydwarf" and becomes "greydwarf"; a key that is left empty is
                    // skipped.
                    key = key.Substring(6);
                }
                if (key.Length > 0)
                {
                    byTrophy[key] = pair.Value;
                }
            }
            // An exact name match is returned untinted.
            if (byTrophy.TryGetValue(name, out sprite))
            {
                return sprite;
            }
            // Prefix aliases are applied in turn, each to the result of the one before, e.g.
            // "greylingx" becomes "greydwarfx" before prefix matching.
            string legacy = name;
            foreach (KeyValuePair<string, string> alias in Aliases)
            {
                if (legacy.StartsWith(alias.Key))
                {
                    legacy = alias.Value + legacy.Substring(alias.Key.Length);
                }
            }
            Sprite fallback = null;
            int best = 0;
            foreach (KeyValuePair<string, Sprite> pair in byTrophy)
            {
                // Keys shorter than three characters are ignored, and the longest matching prefix
                // wins: "greydwarfelite" matches the "greydwarf" key with length 9.
                if (pair.Key.Length >= 3 && pair.Key.Length > best && legacy.StartsWith(pair.Key))
                {
                    fallback = pair.Value;
                    best = pair.Key.Length;
                }
            }
            // The tint is chosen from the original normalized name, not the aliased one.
            return fallback != null ? UiKit.TintSprite(fallback, VariantTint(name), 0.65f) : null;
        }

        /// Variante pilotée par le nom du prefab (assets voisins = teinte de la famille parente).
        private static Color VariantTint(string name)
        {
            // Keyword groups are tested in this order and the first group with a substring hit
            // decides the colour, so a name containing both "fire" and "elite" gets the fire tint.
            // Names that match no group get the last colour.
            if (Has(name, "poison", "rancid", "blob", "ooze"))
            {
                return new Color(0.55f, 1.5f, 0.45f);
            }
            if (Has(name, "fire", "charred", "ash", "lava", "morgen", "burn"))
            {
                return new Color(1.6f, 0.7f, 0.3f);
            }
            if (Has(name, "frost", "ice", "cold", "hildir"))
            {
                return new Color(0.6f, 1.1f, 1.6f);
            }
            if (Has(name, "tar"))
            {
                return new Color(0.55f, 0.5f, 0.5f);
            }
            if (Has(name, "cub", "calf", "piggy", "young", "brood", "hatch", "baby"))
            {
                return new Color(1.5f, 1.35f, 0.7f);
            }
            if (Has(name, "elite", "brute", "boss", "summon", "friendly", "tamed"))
            {
                return new Color(1.5f, 0.45f, 0.45f);
            }
            return new Color(1.15f, 0.6f, 1.5f);
        }

        /// <summary>
        /// Plain substring test that is case-sensitive; callers pass names already lowercased by
        /// Normalize.
        /// </summary>
        private static bool Has(string name, params string[] keywords)
        {
            foreach (string k in keywords)
            {
                if (name.Contains(k))
                {
                    return true;
                }
            }
            return false;
        }

        private static string Normalize(string s)
        {
            return s.Replace("_", string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Prefix rewrites used only for the prefix-matching stage of FindCreatureIcon.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] Aliases = new[]
        {
            new KeyValuePair<string, string>("greyling", "greydwarf"),
            new KeyValuePair<string, string>("dverger", "dvergr")
        };

        /// <summary>
        /// Returns the fallback when the token is empty, or when the localized text is empty or
        /// starts with "[". With no Localization instance the raw token is returned.
        /// </summary>
        internal static string Loc(string token, string fallback)
        {
            if (string.IsNullOrEmpty(token))
            {
                return fallback;
            }
            string localized = Localization.instance != null ? Localization.instance.Localize(token) : token;
            return string.IsNullOrEmpty(localized) || localized.StartsWith("[") ? fallback : localized;
        }
    }
}
