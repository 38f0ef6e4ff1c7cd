/*
 * Supplies the mod's interface texts in the game's selected language, from text files the player
 * can edit under the BepInEx config folder. EnsureFiles creates the folder and appends any missing
 * default keys to English.txt and French.txt. Get builds and caches one dictionary for the current
 * language. That dictionary starts from the built-in table (French for French, English for any
 * other language) and is overlaid with the entries parsed from the matching file, or from
 * English.txt when that file is absent and the language isn't French. A key found nowhere falls
 * back to the English table and then to the key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;

namespace ValheimCreativeMenu
{
    internal static class Lang
    {
        /// <summary>
        /// Recomputed on every access as the config path plus ValheimCreativeMenu/Languages, so it
        /// always follows the current BepInEx config location.
        /// </summary>
        private static string Folder
        {
            get { return Path.Combine(Path.Combine(Paths.ConfigPath, "ValheimCreativeMenu"), "Languages"); }
        }

        /// <summary>
        /// Any I/O failure is only logged: Get keeps working because Parse returns an empty
        /// dictionary for a missing file, leaving the built-in tables in place.
        /// </summary>
        internal static void EnsureFiles()
        {
            try
            {
                // Must run before the writes; it does nothing when the folder already exists.
                Directory.CreateDirectory(Folder);
                WriteOrComplete("English", English);
                WriteOrComplete("French", French);
            }
            catch (Exception e)
            {
                CreativeMenuPlugin.Log.LogWarning("Fichiers de langue impossibles à créer : " + e.Message);
            }
        }

        /// <summary>
        /// Merged texts for _currentLanguage. The cache is rebuilt only when the selected language
        /// name changes, so edits to the file for the active language are not reread until the game
        /// restarts.
        /// </summary>
        private static Dictionary<string, string> _current;
        private static string _currentLanguage;

        internal static string Get(string key)
        {
            // Before the game's Localization instance exists, English is assumed, and the cache is
            // rebuilt once the real language becomes known.
            string lang = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : "English";
            if (_current == null || _currentLanguage != lang)
            {
                _current = Load(lang);
                _currentLanguage = lang;
            }
            string value;
            // Lookup order is the merged dictionary, then the English table, then the key itself.
            // For example, an unknown key "foo" comes back as "foo", so a missing text shows its
            // key instead of throwing.
            if (_current.TryGetValue(key, out value)) return value;
            if (English.TryGetValue(key, out value)) return value;
            return key;
        }

        private static Dictionary<string, string> Load(string language)
        {
            // Copies the built-in table rather than using it, because the file entries overwrite
            // values in place and the static defaults must stay untouched.
            Dictionary<string, string> result = new Dictionary<string, string>(language == "French" ? French : English);
            string path = Path.Combine(Folder, language + ".txt");
            // A language with no file of its own, such as German, uses English.txt over the
            // English defaults; French without French.txt keeps its built-in French table.
            if (!File.Exists(path) && language != "French") path = Path.Combine(Folder, "English.txt");
            foreach (KeyValuePair<string, string> kv in Parse(path)) result[kv.Key] = kv.Value;
            return result;
        }

        /// <summary>
        /// Reads "key = value" lines with both sides trimmed, skipping blank lines and lines
        /// starting with #. The split is at the first '=', so "a = b = c" gives key "a" and value
        /// "b = c". A repeated key keeps its last value, and a literal backslash-n in a value
        /// becomes a newline.
        /// </summary>
        private static Dictionary<string, string> Parse(string path)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // A missing file yields an empty dictionary rather than an exception, which both Load
            // and WriteOrComplete rely on.
            if (!File.Exists(path)) return result;
            try
            {
                // The whole file is read before any entry is stored, so a read failure leaves the
                // result empty rather than partly filled.
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int eq = line.IndexOf('=');
                    // Lines with no '=' or with an empty key (a leading '=') are ignored.
                    if (eq <= 0) continue;
                    result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                }
            }
            catch (Exception e)
            {
                CreativeMenuPlugin.Log.LogWarning("Lecture de " + path + " impossible : " + e.Message);
            }
            return result;
        }

        // Ajoute les clés manquantes en fin de fichier : la mise à jour du mod
        // n'écrase jamais les traductions déjà présentes.
        private static void WriteOrComplete(string language, Dictionary<string, string> defaults)
        {
            // Only keys are compared, so a value the player changed is kept, while a key line the
            // player deleted or commented out with # is appended again on the next start.
            string path = Path.Combine(Folder, language + ".txt");
            Dictionary<string, string> existing = Parse(path);
            StringBuilder addition = new StringBuilder();
            if (File.Exists(path))
            {
                // The leading line break also ends a last line written without a newline, so the
                // first appended key never merges into it.
                addition.AppendLine();
            }
            else
            {
                // The header is written only when the file is created, so it appears once.
                addition.AppendLine("# Creative Menu - " + language);
                addition.AppendLine("# Format : cle = texte   (\\n = retour a la ligne, {0} {1} = valeurs). Redemarre le jeu apres modification.");
                addition.AppendLine();
            }
            int added = 0;
            foreach (KeyValuePair<string, string> kv in defaults)
            {
                if (existing.ContainsKey(kv.Key)) continue;
                // Newlines are escaped back to \n so the line round-trips through Parse, which
                // turns them back into real newlines.
                addition.AppendLine(kv.Key + " = " + kv.Value.Replace("\n", "\\n"));
                added++;
            }
            // When nothing is missing the file is not touched, so repeated starts don't make it
            // grow.
            if (added == 0) return;
            // Appends, creating the file if needed, in UTF-8 without a byte order mark, the same
            // encoding Parse reads with.
            File.AppendAllText(path, addition.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Defaults for English.txt and the final fallback for every language. The {0} and {1}
        /// markers in some values are placeholders that callers fill in.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "menu_title", "Creative Menu" },
            { "tab_favorites", "Favorites" },
            { "tab_recents", "Recent" },
            { "tab_all", "All" },
            { "tab_weapons", "Weapons & Tools" },
            { "tab_armor", "Armor & Gear" },
            { "tab_consumables", "Food & Potions" },
            { "tab_materials", "Materials" },
            { "tab_pieces", "Building" },
            { "tab_creatures", "Creatures" },
            { "tab_bosses", "Bosses" },
            { "tab_dlc", "DLC" },
            { "source_label", "Origin" },
            { "source_all", "All" },
            { "source_vanilla", "Game" },
            { "source_mods", "Mods" },
            { "search_placeholder", "Search by name or prefab…" },
            { "results", "results" },
            { "empty_results", "Nothing matches this search." },
            { "empty_favorites", "No favorites yet.\nMiddle-click an item, or use the diamond in the details panel." },
            { "empty_recents", "Nothing used yet." },
            { "details_empty", "Select an item to see its details and options." },
            { "favorite", "favorite" },
            { "health", "Health:" },
            { "quantity", "Amount" },
            { "quality", "Quality" },
            { "variant", "Variant" },
            { "level", "Stars" },
            { "stars_value", "{0} / 6" },
            { "tamed", "Tamed" },
            { "yes", "Yes" },
            { "no", "No" },
            { "max", "Max" },
            { "action_give", "Give" },
            { "action_place", "Place with the hammer" },
            { "action_spawn", "Spawn" },
            { "action_to_inventory", "Add to inventory" },
            { "action_give_set", "Give the full set" },
            { "action_place_decor", "Place with the hammer" },
            { "hotbar_no_creatures", "The quick bar only places with the hammer: creatures can't go there." },
            { "decor_remove", "Remove" },
            { "key_right_click", "Right click" },
            { "key_middle_click", "Middle click" },
            { "hint_menu", "Menu" },
            { "hint_remove", "Remove" },
            { "hint_undo", "Undo / Redo" },
            { "hint_hotbar", "Quick bar" },
            { "hotbar_label", "Quick bar" },
            { "hotbar_help", "Drag an item here, or hover it and press 1-8. Hammer placing only." },
            { "hotbar_assigned", "{0} assigned to slot {1}" },
            { "hint", "Click: select   •   Double-click / Enter: use   •   Right-click: use one   •   Middle-click: favorite   •   Drag: quick bar" },
            { "clear_inventory", "Clear inventory" },
            { "clear_confirm", "Click again to confirm" },
            { "inventory_cleared", "{0} item(s) removed from the inventory" },
            { "inventory_full", "Inventory full!" },
            { "set_given", "Set: {0} / {1} pieces given" },
            { "need_hammer", "You need the Creative Hammer in your inventory." },
            { "undo_done", "Undone" },
            { "undo_empty", "Nothing to undo" },
            { "redo_done", "Redone" },
            { "redo_empty", "Nothing to redo" },
            { "no_access", "The creative menu requires the nocost command or a world with no build cost." },
            { "no_access_admin", "On this server, the creative menu is reserved for administrators." },
            { "server_no_mod", "This server doesn't have Creative Menu: the Creative Hammer may disappear." },
            { "version_mismatch", "Creative Menu: server version {0}, yours {1}." },
            { "dlc_owned", "You own this DLC" },
            { "dlc_not_owned", "You don't own this DLC: the item can't be used" },
            { "hammer_name", "Creative Hammer" },
            { "hammer_description", "A hammer imbued with blue magic. Right click to open the creative menu." }
        };

        /// <summary>
        /// Used as the base only when the game's language name is exactly "French". Keys absent
        /// here still resolve through the English table in Get.
        /// </summary>
        private static readonly Dictionary<string, string> French = new Dictionary<string, string>
        {
            { "menu_title", "Menu créatif" },
            { "tab_favorites", "Favoris" },
            { "tab_recents", "Récents" },
            { "tab_all", "Tout" },
            { "tab_weapons", "Armes & Outils" },
            { "tab_armor", "Armures & Équipement" },
            { "tab_consumables", "Nourriture & Potions" },
            { "tab_materials", "Matériaux" },
            { "tab_pieces", "Construction" },
            { "tab_creatures", "Créatures" },
            { "tab_bosses", "Boss" },
            { "tab_dlc", "DLC" },
            { "source_label", "Origine" },
            { "source_all", "Tout" },
            { "source_vanilla", "Jeu" },
            { "source_mods", "Mods" },
            { "search_placeholder", "Rechercher par nom ou prefab…" },
            { "results", "résultats" },
            { "empty_results", "Aucun résultat pour cette recherche." },
            { "empty_favorites", "Aucun favori pour l'instant.\nClic molette sur un élément, ou le losange du panneau de détails." },
            { "empty_recents", "Rien d'utilisé pour l'instant." },
            { "details_empty", "Sélectionne un élément pour voir ses détails et ses options." },
            { "favorite", "favori" },
            { "health", "Points de vie :" },
            { "quantity", "Quantité" },
            { "quality", "Qualité" },
            { "variant", "Variante" },
            { "level", "Étoiles" },
            { "stars_value", "{0} / 6" },
            { "tamed", "Apprivoisé" },
            { "yes", "Oui" },
            { "no", "Non" },
            { "max", "Max" },
            { "action_give", "Donner" },
            { "action_place", "Poser au marteau" },
            { "action_spawn", "Invoquer" },
            { "action_to_inventory", "Mettre dans l'inventaire" },
            { "action_give_set", "Donner l'ensemble complet" },
            { "action_place_decor", "Poser au marteau" },
            { "hotbar_no_creatures", "La barre rapide sert uniquement à poser au marteau : pas de créatures." },
            { "decor_remove", "Retirer" },
            { "key_right_click", "Clic droit" },
            { "key_middle_click", "Clic molette" },
            { "hint_menu", "Menu" },
            { "hint_remove", "Retirer" },
            { "hint_undo", "Annuler / Rétablir" },
            { "hint_hotbar", "Barre rapide" },
            { "hotbar_label", "Barre rapide" },
            { "hotbar_help", "Glisse un élément ici, ou survole-le et appuie sur 1-8. Pose au marteau uniquement." },
            { "hotbar_assigned", "{0} assigné à l'emplacement {1}" },
            { "hint", "Clic : sélectionner   •   Double-clic / Entrée : utiliser   •   Clic droit : utiliser 1   •   Clic molette : favori   •   Glisser : barre rapide" },
            { "clear_inventory", "Vider l'inventaire" },
            { "clear_confirm", "Cliquer à nouveau pour confirmer" },
            { "inventory_cleared", "{0} objet(s) retiré(s) de l'inventaire" },
            { "inventory_full", "Inventaire plein !" },
            { "set_given", "Ensemble : {0} / {1} pièces données" },
            { "need_hammer", "Il te faut le Marteau Créatif dans ton inventaire." },
            { "undo_done", "Annulé" },
            { "undo_empty", "Rien à annuler" },
            { "redo_done", "Rétabli" },
            { "redo_empty", "Rien à rétablir" },
            { "no_access", "Le menu créatif nécessite la commande nocost ou un monde sans coût de construction." },
            { "no_access_admin", "Sur ce serveur, le menu créatif est réservé aux administrateurs." },
            { "server_no_mod", "Ce serveur n'a pas Creative Menu : le Marteau Créatif risque de disparaître." },
            { "version_mismatch", "Creative Menu : version du serveur {0}, la tienne {1}." },
            { "dlc_owned", "Tu possèdes ce DLC" },
            { "dlc_not_owned", "Tu ne possèdes pas ce DLC : l'objet est inutilisable" },
            { "hammer_name", "Marteau Créatif" },
            { "hammer_description", "Un marteau imprégné de magie bleue. Clic droit pour ouvrir le menu créatif." }
        };
    }
}
