/*
 * Builds and caches one sorted list of catalogue entries from the game's item database and scene
 * prefabs. The list is rebuilt whenever the scene instance or the selected language differs from
 * the cached one. GetAll owns that cache, and Find always goes through it, so a lookup never sees
 * a stale build. Build scans items first, collecting trophy sprites along the way, then scene
 * prefabs as creatures, plants and pieces. Each entry passes through Finish, and the list is
 * sorted by category, then by name. Items must come before creatures because creature icons are
 * borrowed from those trophy sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimCreativeMenu
{
    // Catalogue unifié : objets, pièces, nature et créatures lus depuis le jeu et ses mods,
    // dédoublonnés, avec leur icône, les textes localisés et le DLC propriétaire. Reconstruit
    // dès que le catalogue du jeu ou la langue change.
    internal static class CreativeCatalog
    {
        /// <summary>
        /// The cached build, null until the first GetAll call.
        /// </summary>
        private static List<CatalogEntry> _entries;
        /// <summary>
        /// Maps each prefab name to the first entry with that name in sorted order. A name can
        /// appear once per kind, because the keys in Build's seen set carry a kind prefix.
        /// </summary>
        private static Dictionary<string, CatalogEntry> _byPrefab;
        /// <summary>
        /// The scene instance and language the cache was built for; GetAll compares both on every
        /// call.
        /// </summary>
        private static ZNetScene _scene;
        private static string _language;

        // Numéro de version, incrémenté à chaque reconstruction du catalogue.
        internal static int Version { get; private set; }

        internal static List<CatalogEntry> GetAll()
        {
            // Without localization the language is the empty string, so a build made before
            // localization exists is redone once a real language is reported.
            string language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : string.Empty;
            // Rebuilds when there is no build yet, when the scene object was replaced (for example
            // a new world load, or null becoming an instance), or when the language changed.
            if (_entries == null || _scene != ZNetScene.instance || _language != language)
            {
                _entries = Build();
                _byPrefab = new Dictionary<string, CatalogEntry>();
                foreach (CatalogEntry entry in _entries)
                {
                    // Only the first entry per name is kept, so Find returns the one with the
                    // lowest category, then the alphabetically first name.
                    if (!_byPrefab.ContainsKey(entry.PrefabName))
                    {
                        _byPrefab[entry.PrefabName] = entry;
                    }
                }

                _scene = ZNetScene.instance;
                _language = language;
                // Changes on every rebuild, so callers holding entries can tell that they are
                // outdated.
                Version++;
            }

            return _entries;
        }

        internal static CatalogEntry Find(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }

            // Refreshes the cache and guarantees that _byPrefab exists before the lookup.
            GetAll();
            return _byPrefab.TryGetValue(prefabName, out CatalogEntry entry) ? entry : null;
        }

        private static List<CatalogEntry> Build()
        {
            List<CatalogEntry> result = new List<CatalogEntry>();
            // Keys carry a kind prefix ("I:", "C:", "N:", "P:"), so duplicates are rejected only
            // within the same kind.
            HashSet<string> seen = new HashSet<string>();
            // Filled during the item pass and read during the creature pass by FindCreatureIcon.
            Dictionary<string, Sprite> trophyIcons = new Dictionary<string, Sprite>();
            // Computed once per build; it maps each harvested item name to the plant that yields
            // it.
            Dictionary<string, GameObject> worldByItem = FindWorldPrefabs();

            // 1) Objets : panoplie, matériaux, consommables, trophées, armes.
            if (ObjectDB.instance != null)
            {
                foreach (GameObject go in ObjectDB.instance.m_items)
                {
                    if (go == null)
                    {
                        continue;
                    }

                    ItemDrop drop = go.GetComponent<ItemDrop>();
                    if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                    {
                        continue;
                    }

                    ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                    Sprite icon = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
                    // Skips items with no icon, and skips repeated names in the item list because
                    // seen.Add returns false for them.
                    if (icon == null || !seen.Add("I:" + go.name))
                    {
                        continue;
                    }

                    string itemType = shared.m_itemType.ToString();
                    // Tests the enum's name, so every item type whose name starts with "Troph"
                    // contributes its icon for creatures.
                    if (itemType.StartsWith("Troph"))
                    {
                        trophyIcons[go.name] = icon;
                    }

                    string dlc = shared.m_dlc ?? string.Empty;
                    // Any DLC tag overrides the type: a DLC weapon is filed under Dlc, not
                    // WeaponsTools.
                    Category category = dlc.Length > 0 ? Category.Dlc : Categorize(itemType);
                    GameObject worldPrefab = null;
                    // Only materials get a world prefab; a harvested item maps to the plant that
                    // yields it, as chosen by FindWorldPrefabs.
                    if (category == Category.Materials)
                    {
                        worldByItem.TryGetValue(go.name, out worldPrefab);
                    }

                    result.Add(Finish(new CatalogEntry
                    {
                        Kind = EntryKind.Item,
                        Category = category,
                        Prefab = go,
                        PrefabName = go.name,
                        DisplayName = Loc(shared.m_name, go.name),
                        Description = Loc(shared.m_description, string.Empty),
                        Icon = icon,
                        MaxStack = Mathf.Max(1, shared.m_maxStackSize),
                        MaxQuality = Mathf.Max(1, shared.m_maxQuality),
                        Variants = Mathf.Max(1, shared.m_variants),
                        SetName = shared.m_setName ?? string.Empty,
                        Dlc = dlc,
                        WorldPrefab = worldPrefab,
                    }));
                }
            }

            // 2) Créatures et boss, puis nature et pièces.
            if (ZNetScene.instance != null)
            {
                foreach (GameObject go in ZNetScene.instance.m_prefabs)
                {
                    if (go == null)
                    {
                        continue;
                    }

                    Character character = go.GetComponent<Character>();
                    if (character != null)
                    {
                        // Excludes the player both by component type and by prefab name.
                        if (character is Player || go.name == "Player" || !seen.Add("C:" + go.name))
                        {
                            continue;
                        }

                        result.Add(Finish(new CatalogEntry
                        {
                            Kind = EntryKind.Creature,
                            Category = character.m_boss ? Category.Bosses : Category.Creatures,
                            Prefab = go,
                            PrefabName = go.name,
                            DisplayName = Loc(character.m_name, go.name),
                            Description = Lang.Get("health") + " " + character.m_health.ToString("0"),
                            Icon = FindCreatureIcon(go, trophyIcons),
                        }));
                        // Stops here, so a character prefab that also carries Piece or Pickable is
                        // never listed a second time.
                        continue;
                    }

                    Piece piece = go.GetComponent<Piece>();
                    Pickable pickable = go.GetComponent<Pickable>();

                    // Ressources naturelles : baies, mûres, myrtilles, framboises…
                    // Les plantes présentes dans le monde sont des prefabs Pickable_* :
                    // on leur donne l'icône et le nom de la pièce correspondante
                    // s'il en existe une, sinon le nom de l'objet récolté.
                    if (pickable != null && go.GetComponent<ItemDrop>() == null)
                    {
                        CatalogEntry nature = NatureEntry(go, pickable, piece);
                        if (nature != null && seen.Add("N:" + go.name))
                        {
                            result.Add(Finish(nature));
                        }

                        continue;
                    }

                    // Le reste des pièces : meubles, déco, architecture.
                    if (piece != null && piece.m_icon != null && go.GetComponent<ItemDrop>() == null && seen.Add("P:" + go.name))
                    {
                        string dlc = piece.m_dlc ?? string.Empty;
                        result.Add(Finish(new CatalogEntry
                        {
                            Kind = EntryKind.Piece,
                            Category = dlc.Length > 0 ? Category.Dlc : Category.Pieces,
                            Prefab = go,
                            PrefabName = go.name,
                            DisplayName = Loc(piece.m_name, go.name),
                            Description = Loc(piece.m_description, string.Empty),
                            Icon = piece.m_icon,
                            Dlc = dlc,
                        }));
                    }
                }
            }

            // Orders by Category enum value, then by display name ignoring case. List.Sort is not
            // stable, so entries equal in both keys have no fixed order.
            result.Sort((CatalogEntry a, CatalogEntry b) =>
            {
                int byCategory = a.Category.CompareTo(b.Category);
                return byCategory != 0
                    ? byCategory
                    : string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase);
            });

            CreativeMenuPlugin.Debug("Catalogue créatif : " + result.Count + " entrées.");
            // The preview audit runs only when full logs are on, since it walks every entry.
            if (CreativeMenuPlugin.FullLogs)
            {
                // Contrôle des aperçus de toutes les entrées.
                CreativeBuild.AuditPreviews(result);
            }

            return result;
        }

        // Ressource naturelle : son prefab Pickable, ce qu'elle donne, et l'apparence de la
        // pièce correspondante (nom et icône) quand elle existe.
        private static CatalogEntry NatureEntry(GameObject go, Pickable pickable, Piece piece)
        {
            // Returns null when the plant yields nothing, when the yielded item has no data, or
            // when no icon can be found.
            if (pickable.m_itemPrefab == null)
            {
                return null;
            }

            // A piece counts only when it has an icon, and then its icon and name take priority.
            bool withPiece = piece != null && piece.m_icon != null;
            ItemDrop yieldDrop = pickable.m_itemPrefab.GetComponent<ItemDrop>();
            if (yieldDrop == null || yieldDrop.m_itemData == null || yieldDrop.m_itemData.m_shared == null)
            {
                return null;
            }

            ItemDrop.ItemData.SharedData yieldShared = yieldDrop.m_itemData.m_shared;
            // The piece icon is used first, otherwise the yielded item's first icon.
            Sprite icon = withPiece
                ? piece.m_icon
                : yieldShared.m_icons != null && yieldShared.m_icons.Length > 0 ? yieldShared.m_icons[0] : null;
            if (icon == null)
            {
                return null;
            }

            // Nom : celui imposé par la plante, sinon celui de la pièce, sinon celui de ce
            // qu'elle donne (précédé de « buisson » pour les buissons).
            string yieldName = Loc(yieldShared.m_name, pickable.m_itemPrefab.name);
            // Name priority is the plant's override, then the piece name, then a name built from
            // the yield.
            string name = Loc(pickable.m_overrideName, string.Empty);
            if (name.Length == 0 && withPiece)
            {
                name = Loc(piece.m_name, string.Empty);
            }

            if (name.Length == 0)
            {
                // For a prefab whose name contains "Bush" or "Shrub", the lowercase test matches,
                // and the nature_bush text is formatted with the yield's name.
                string id = go.name.ToLowerInvariant();
                name = id.Contains("bush") || id.Contains("shrub")
                    ? string.Format(Lang.Get("nature_bush"), yieldName)
                    : yieldName;
            }

            return new CatalogEntry
            {
                Kind = EntryKind.Piece,
                Category = Category.Nature,
                Prefab = go,
                PrefabName = go.name,
                DisplayName = name,
                Description = string.Format(Lang.Get("nature_gives"), yieldName),
                Icon = icon,
            };
        }

        // Associe chaque objet récolté au prefab Pickable qui le donne, en préférant les
        // prefabs Pickable_* du monde.
        private static Dictionary<string, GameObject> FindWorldPrefabs()
        {
            Dictionary<string, GameObject> result = new Dictionary<string, GameObject>();
            if (ZNetScene.instance == null)
            {
                return result;
            }

            foreach (GameObject go in ZNetScene.instance.m_prefabs)
            {
                if (go == null)
                {
                    continue;
                }

                Pickable pickable = go.GetComponent<Pickable>();
                if (pickable == null || pickable.m_itemPrefab == null)
                {
                    continue;
                }

                string item = pickable.m_itemPrefab.name;
                // The first plant found is kept unless it lacks the Pickable_ prefix and a later
                // one has it. A piece-like prefab listed first is therefore replaced by
                // Pickable_X, but a second Pickable_ never replaces the first one.
                if (!result.TryGetValue(item, out GameObject known) || (!known.name.StartsWith("Pickable_") && go.name.StartsWith("Pickable_")))
                {
                    result[item] = go; // la plante du monde, plutôt que la pièce
                }
            }

            return result;
        }

        // Les créatures n'ont pas d'icône propre : on leur rend le trophée que le jeu connaît.
        // D'abord par le drop réel du prefab (Troll -> TrophyTroll), sinon par le nom
        // (Greyling -> TrophyGreydwarf, grâce aux alias).
        private static Sprite FindCreatureIcon(GameObject creature, Dictionary<string, Sprite> trophyIcons)
        {
            // The first pass uses the real drop table: the first dropped prefab that has a known
            // trophy icon wins.
            CharacterDrop drop = creature.GetComponent<CharacterDrop>();
            if (drop != null && drop.m_drops != null)
            {
                foreach (CharacterDrop.Drop item in drop.m_drops)
                {
                    if (item != null && item.m_prefab != null && trophyIcons.TryGetValue(item.m_prefab.name, out Sprite icon))
                    {
                        return icon;
                    }
                }
            }

            // Normalize strips underscores and spaces and lowercases, so "Greyling" becomes
            // "greyling".
            string name = Normalize(creature.name);
            // Rebuilt on each call. It is keyed by the trophy name minus its prefix, so
            // "TrophyGreydwarf" gives "greydwarf", and a later trophy with the same key overwrites
            // an earlier one.
            Dictionary<string, Sprite> byName = new Dictionary<string, Sprite>();
            foreach (KeyValuePair<string, Sprite> pair in trophyIcons)
            {
                string key = Normalize(pair.Key);
                if (key.StartsWith("trophy"))
                {
                    key = key.Substring(6); // on retire le préfixe « Trophy »
                }

                // An empty key, from a bare "Trophy" name, is dropped because every name starts
                // with the empty string.
                if (key.Length > 0)
                {
                    byName[key] = pair.Value;
                }
            }

            // Correspondance exacte du nom normalisé.
            if (byName.TryGetValue(name, out Sprite found))
            {
                return found;
            }

            // Puis alias de préfixe (greyling -> greydwarf) et correspondance de préfixe la plus longue.
            string alias = name;
            // Aliases are applied in array order, each rewriting only the prefix: "greyling"
            // becomes "greydwarf", and "dvergermage" becomes "dvergrmage".
            foreach (KeyValuePair<string, string> entry in Aliases)
            {
                if (alias.StartsWith(entry.Key))
                {
                    alias = entry.Value + alias.Substring(entry.Key.Length);
                }
            }

            Sprite best = null;
            int bestLength = 0;
            // Keeps the longest key of at least 3 characters that prefixes the aliased name.
            // "greydwarfelite" picks "greydwarf" over any shorter match. "greyling" never matches
            // exactly, so it reaches this loop through its alias and comes back tinted.
            foreach (KeyValuePair<string, Sprite> entry in byName)
            {
                if (entry.Key.Length >= 3 && entry.Key.Length > bestLength && alias.StartsWith(entry.Key))
                {
                    best = entry.Value;
                    bestLength = entry.Key.Length;
                }
            }

            // With no match the entry has no icon, and its grid cell shows the fallback text
            // instead.
            if (best == null)
            {
                return null;
            }

            // Une variante (feu, givre, poison…) teinte le trophée emprunté.
            return UiKit.TintSprite(best, VariantTint(name), 0.65f);
        }

        // Couleur d'accent de chaque variante. Les nuances sont assez faibles pour que la forme
        // du trophée reste reconnaissable.
        private static Color VariantTint(string name)
        {
            // The checks run in order and the first match wins: a name containing both "fire" and
            // "frost" gets the fire colour.
            if (Has(name, "poison", "rancid", "blob", "ooze")) return new Color(0.55f, 1.50f, 0.45f);
            if (Has(name, "fire", "charred", "ash", "lava", "morgen", "burn")) return new Color(1.60f, 0.70f, 0.30f);
            if (Has(name, "frost", "ice", "cold", "hildir")) return new Color(0.60f, 1.10f, 1.60f);
            if (Has(name, "tar")) return new Color(0.55f, 0.50f, 0.50f);
            if (Has(name, "cub", "calf", "piggy", "young", "brood", "hatch", "baby")) return new Color(1.50f, 1.35f, 0.70f);
            if (Has(name, "elite", "brute", "boss", "summon", "friendly", "tamed")) return new Color(1.50f, 0.45f, 0.45f);

            // Variante sans précision : une pointe de violet signale qu'elle est à part.
            return new Color(1.15f, 0.60f, 1.50f);
        }

        /// <summary>
        /// Plain substring test that is case sensitive; callers pass normalized lowercase names.
        /// </summary>
        private static bool Has(string name, params string[] keywords)
        {
            foreach (string keyword in keywords)
            {
                if (name.Contains(keyword))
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
        /// Order matters, because each alias sees the result of the previous one.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] Aliases =
        {
            new KeyValuePair<string, string>("greyling", "greydwarf"),
            new KeyValuePair<string, string>("dverger", "dvergr"),
        };

        /// <summary>
        /// DlcOwned is true when there is no DLC or no DLC manager. SearchKey joins the display
        /// name and prefab name in lowercase, so a search can match either one.
        /// </summary>
        private static CatalogEntry Finish(CatalogEntry e)
        {
            e.IsVanilla = VanillaRegistry.IsVanilla(e.PrefabName);
            e.DlcOwned = e.Dlc.Length == 0 || DLCMan.instance == null || DLCMan.instance.IsDLCInstalled(e.Dlc);
            e.SearchKey = (e.DisplayName + " " + e.PrefabName).ToLowerInvariant();
            return e;
        }

        /// <summary>
        /// Maps the item-type enum name to a category. Any unlisted type, including trophies, falls
        /// to Materials.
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

        // Libellé localisé ; repli sur un identifiant lisible.
        internal static string Loc(string token, string fallback)
        {
            // A null or empty token returns the fallback unchanged.
            if (string.IsNullOrEmpty(token))
            {
                return fallback;
            }

            string resolved = Localization.instance != null ? Localization.instance.Localize(token) : token;
            // A result that is empty or starts with "[" is treated as unresolved and replaced by
            // the fallback.
            return string.IsNullOrEmpty(resolved) || resolved.StartsWith("[") ? fallback : resolved;
        }
    }
}
