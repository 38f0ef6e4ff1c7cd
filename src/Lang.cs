/*
 * Supplies the menu's interface text by key, in the game's selected language. Two built-in tables,
 * English and French, hold every default. At startup EnsureFiles writes them into editable text
 * files, appending only the keys a file lacks so user edits survive. Get loads the active language
 * once and caches it, rebuilding the table only when the selected language changes. A table is
 * built by copying the built-in one and overlaying the lines parsed from the language's file;
 * lookups then fall back to built-in English and finally to the raw key. Parse and WriteOrComplete
 * share one line format, so escaped line breaks that are written out are restored on reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Translations. The English text is built into the mod; dedicated files can be added :
    /// BepInEx/config/ValheimCreativeMenu/Languages/French.txt - one "key = text" per line
    /// (\n for a line break, {0} {1} for values). Missing lines fall back to the English text.
    /// </summary>
    internal static class Lang
    {
        /// <summary>
        /// Rebuilt on every access from the config path, so it depends on no initialisation order;
        /// the files live two folders below that path.
        /// </summary>
        private static string Folder => Path.Combine(Path.Combine(Paths.ConfigPath, "ValheimCreativeMenu"), "Languages");

        /// <summary>
        /// Meant to run before the first Get so both files exist on disk. Both writes share one
        /// try: if the directory or the English file fails, the French file is not attempted either
        /// and only a warning is logged. Get still works from the built-in tables.
        /// </summary>
        internal static void EnsureFiles()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                WriteOrComplete("English", English);
                WriteOrComplete("French", French);
            }
            catch (Exception ex) { CreativeMenuPlugin.Log.LogWarning("Fichiers de langue impossibles à créer : " + ex.Message); }
        }

        /// <summary>
        /// Cached table for _currentLanguage, built by Load and null until the first Get. It is
        /// only rebuilt when the language changes, so edits to a file made while the game runs are
        /// not seen until a restart or a language switch.
        /// </summary>
        private static Dictionary<string, string> _current;
        private static string _currentLanguage;

        /// <summary>Text for the key in the active language (translated, then English, then the raw key).</summary>
        internal static string Get(string key)
        {
            // When no Localization instance exists, English is used. Any selected language name
            // other than French still works: Load builds it from the English defaults plus a file
            // of that name, if one exists.
            var language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : "English";
            // Rebuild the cache when it is empty or the selected language differs from the one it
            // was built for; otherwise every Get is a single dictionary lookup.
            if (_current == null || _currentLanguage != language)
            {
                _current = Load(language);
                _currentLanguage = language;
            }

            // _current already holds its language's built-in defaults overlaid with the file, so
            // this lookup covers both. The English check below only matters for keys the French
            // table lacks. Returning the key itself makes a missing entry show visibly in the
            // interface instead of throwing.
            if (_current.TryGetValue(key, out var text)) return text;
            if (English.TryGetValue(key, out text)) return text;
            return key;
        }

        /// <summary>
        /// Builds a fresh table for one language. The dictionary constructor copies the built-in
        /// table, so the static defaults are never modified by the overlay.
        /// </summary>
        private static Dictionary<string, string> Load(string language)
        {
            var dict = new Dictionary<string, string>(language == "French" ? French : English);
            var path = Path.Combine(Folder, language + ".txt");
            // Example: with German selected and no German.txt, the result is the English table
            // overlaid with English.txt, so edits to the English file also show for that language.
            // French without French.txt keeps its built-in French table.
            if (!File.Exists(path) && language != "French") path = Path.Combine(Folder, "English.txt");
            // File entries overwrite defaults key by key, so a file holding only a few lines
            // changes only those texts.
            foreach (var kv in Parse(path)) dict[kv.Key] = kv.Value;
            return dict;
        }

        /// <summary>
        /// Reads one language file into key/text pairs. A missing file yields an empty table, so
        /// callers need not check that it exists.
        /// </summary>
        private static Dictionary<string, string> Parse(string path)
        {
            var dict = new Dictionary<string, string>();
            if (!File.Exists(path)) return dict;
            try
            {
                // ReadAllLines reads the whole file before any line is parsed, so a read failure
                // leaves the table empty and the catch below returns it as is.
                foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
                {
                    var line = raw.Trim();
                    // Blank lines and lines starting with # are skipped; this is how the header
                    // written by WriteOrComplete is ignored.
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    var eq = line.IndexOf('=');
                    // eq <= 0 drops lines with no '=' and lines whose key would be empty, such as
                    // '= text'.
                    if (eq <= 0) continue;
                    // Only the first '=' splits, so the text may itself contain '='. Example:
                    // 'status_line = {0}: {1}' gives key status_line and text '{0}: {1}'. The two
                    // characters backslash-n become a real line break, reversing the escaping in
                    // WriteOrComplete. A repeated key keeps its last line.
                    dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                }
            }
            catch (Exception ex) { CreativeMenuPlugin.Log.LogWarning("Lecture de " + path + " impossible : " + ex.Message); }
            return dict;
        }

        /// <summary>Creates the file, or appends the entries missing from it.</summary>
        private static void WriteOrComplete(string language, Dictionary<string, string> defaults)
        {
            var path = Path.Combine(Folder, language + ".txt");
            // Keys already present in the file are left alone whatever their text, so a translated
            // or edited line is never overwritten. Only keys absent from the file are appended.
            var existing = Parse(path);
            var sb = new StringBuilder();
            // An existing file gets a leading blank line, so the appended block starts on its own
            // line even if the file's last line has no trailing newline. A new file gets a header
            // of # lines that Parse skips.
            if (File.Exists(path))
            {
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine("# Creative Menu - " + language);
                sb.AppendLine("# Format : cle = texte   (\\n = retour a la ligne, {0} {1} = valeurs). Redemarre le jeu apres modification.");
                sb.AppendLine();
            }
            // Counts the appended entries so the write below can be skipped when the file already
            // has every key.
            int added = 0;
            foreach (var kv in defaults)
            {
                if (existing.ContainsKey(kv.Key)) continue;
                // Real line breaks are written back as the two characters backslash-n, keeping
                // each entry on one line so Parse can read it back.
                sb.AppendLine(kv.Key + " = " + kv.Value.Replace("\n", "\\n"));
                added++;
            }
            // When nothing is missing the file is not touched at all, so a complete file keeps its
            // exact content and does not gain a blank line on every start.
            if (added == 0) return;
            // AppendAllText also creates the file when it does not exist. The encoding is UTF-8
            // without a byte order mark, matching the UTF-8 read in Parse, which keeps accented
            // text intact.
            File.AppendAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Built-in English text and the last fallback of Get for every key. It is also the default
        /// content written into English.txt and the base table for any language other than French.
        /// Placeholders such as {0} and {1} are left in place, because Get returns the text
        /// unformatted.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            {"menu_title","Creative Menu"},
            {"tab_favorites","Favorites"},{"tab_recents","Recent"},{"tab_all","All"},
            {"tab_weapons","Weapons & Tools"},{"tab_armor","Armor & Gear"},{"tab_consumables","Food & Potions"},
            {"tab_materials","Materials"},{"tab_pieces","Building"},{"tab_creatures","Creatures"},
            {"tab_bosses","Bosses"},{"tab_dlc","DLC"},
            {"source_label","Origin"},{"source_all","All"},{"source_vanilla","Game"},{"source_mods","Mods"},
            {"search_placeholder","Search by name or prefab…"},{"results","results"},{"empty_results","Nothing matches this search."},
            {"empty_favorites","No favorites yet.\nMiddle-click an item, or use the diamond in the details panel."},
            {"empty_recents","Nothing used yet."},
            {"details_empty","Select an item to see its details and options."},
            {"favorite","favorite"},
            {"health","Health:"},{"quantity","Amount"},{"quality","Quality"},{"variant","Variant"},{"level","Stars"},{"stars_value","{0} / 6"},{"tamed","Tamed"},
            {"yes","Yes"},{"no","No"},{"max","Max"},
            {"action_give","Give"},{"action_place","Place with the hammer"},{"action_spawn","Spawn"},
            {"action_to_inventory","Add to inventory"},{"action_give_set","Give the full set"},
            {"action_place_decor","Place with the hammer"},
            {"hotbar_no_creatures","The quick bar only places with the hammer: creatures can't go there."},
            {"decor_remove","Remove"},
            {"key_right_click","Right click"},{"key_middle_click","Middle click"},
            {"hint_menu","Menu"},{"hint_remove","Remove"},{"hint_undo","Undo / Redo"},{"hint_hotbar","Quick bar"},
            {"hotbar_label","Quick bar"},
            {"hotbar_help","Drag an item here, or hover it and press 1-8. Hammer placing only."},{"hotbar_assigned","{0} assigned to slot {1}"},
            {"hint","Click: select   •   Double-click / Enter: use   •   Right-click: use one   •   Middle-click: favorite   •   Drag: quick bar"},
            {"clear_inventory","Clear inventory"},{"clear_confirm","Click again to confirm"},
            {"inventory_cleared","{0} item(s) removed from the inventory"},
            {"inventory_full","Inventory full!"},{"set_given","Set: {0} / {1} pieces given"},
            {"need_hammer","You need the Creative Hammer in your inventory."},
            {"undo_done","Undone"},{"undo_empty","Nothing to undo"},
            {"redo_done","Redone"},{"redo_empty","Nothing to redo"},
            {"no_access","The creative menu requires the nocost command or a world with no build cost."},
            {"no_access_admin","On this server, the creative menu is reserved for administrators."},
            {"server_no_mod","This server doesn't have Creative Menu: the Creative Hammer may disappear."},
            {"version_mismatch","Creative Menu: server version {0}, yours {1}."},
            {"dlc_owned","You own this DLC"},{"dlc_not_owned","You don't own this DLC: the item can't be used"},
            {"hammer_name","Creative Hammer"},
            {"hammer_description","A hammer imbued with blue magic. Right click to open the creative menu."},
            {"tab_nature","Nature"},{"nature_bush","{0} bush"},{"nature_gives","Harvest: {0}. Places anywhere with the hammer."},
            {"switch_on","ON"},{"switch_off","OFF"},
            // ---------- Pages du menu ----------
            {"card_powers","Player powers"},{"card_comfort","Comfort & bosses"},{"card_weather","Weather"},
            {"god","God mode"},{"god_desc","No damage. Health, stamina and eitr always full."},
            {"ghost","Ghost"},{"ghost_desc","Creatures don't notice you."},
            {"fly","Fly"},{"fly_desc","Jump: up   •   Ctrl: down   •   Run: faster"},
            {"fly_speed","Flight speed"},{"fly_slow","Very slow"},{"fly_fast","Fast"},{"fly_speed_reset","Default speed"},
            {"rested","Rested"},
            {"rested_none","None"},{"rested_infinite","Infinite"},{"minutes","{0} min"},
            {"rested_state_none","Not rested"},{"rested_state_forever","Rested: permanent"},
            {"rested_state_left","Rested: {0} left"},
            {"boss_powers","Boss powers"},
            {"boss_powers_desc","Pick any boss power: it stays active with no time limit, until you die or log out."},
            {"boss_power_none","None"},
            {"weather_desc","Forces the weather around you. In multiplayer, only you see it."},
            {"weather_auto","Automatic (normal weather)"},
            {"player_hint","Everything turns off when you die, log out, or lose access to the creative menu."},
            {"top_player","Player"},{"top_world","World"},
            {"card_tools","Tools"},{"card_time_wind","Time & wind"},{"card_world","World"},
            // ---------- Soins ----------
            {"heal_title","Healing"},{"heal","Full heal"},{"healed","Fully healed"},
            // ---------- Compétences ----------
            {"skills_title","Skills"},{"skills_max","All to max"},{"skills_reset","Reset all"},
            {"skills_maxed","All skills at 100"},{"skills_were_reset","All skills reset"},
            // ---------- Carte ----------
            {"map_title","Map"},{"map_reveal","Reveal map"},{"map_hide","Hide map"},
            {"map_revealed","Map revealed"},{"map_hidden","Map hidden"},
            {"map_teleport","Map teleport"},{"map_teleport_desc","Map open: Ctrl + middle click to teleport there."},
            {"free_camera","Free camera"},
            {"photo_mode_desc","Photo mode: the camera flies and the interface disappears. Left click: hide, right click: show. {0} to come back."},
            {"photo_hint_exit","Left click: hide the interface   •   Right click: show it\nPress {0} to leave the free camera"},
            // ---------- Noms des touches ----------
            {"key_backspace","Backspace"},{"key_escape","Escape"},
            {"key_enter","Enter"},{"key_delete","Delete"},{"key_space","Space"},
            // ---------- Monde ----------
            {"world_hint","Weather, time and wind are only visible to you. The World card affects the whole server."},
            {"time_locked","Fixed time"},
            {"time_locked_desc","Freezes the time of day at the hour below."},
            {"time_of_day","Hour"},
            {"wind_forced","Forced wind"},
            {"wind_forced_desc","Wind direction and strength of your choice (handy for boats)."},
            {"wind_direction","Direction"},{"wind_force","Strength"},
            {"time_wind_note","Only you see the time and wind you choose; the real time of the world doesn't change."},
            {"radius","Radius"},
            {"kill_enemies","Kill"},{"tame_all","Tame"},
            {"remove_drops","Clean"},
            {"killed","{0} creature(s) killed"},{"tamed_count","{0} creature(s) tamed"},{"drops_removed","{0} item(s) removed from the ground"},
            {"bosses_defeated","Bosses defeated"},
            {"raids","Raids"},{"raid_started","Raid started"},{"raid_stop","Stop the raid"},{"raid_stopped","Raid stopped"},
            {"world_admin_note","Affects every player: kill, tame and clean within the radius, progression and raids."},
            {"world_not_admin","Reserved for the host and server admins."},
            {"credits","Creative Menu v{0} by ZenbeDor"},
            {"status_line","{0}: {1}"},
        };

        /// <summary>
        /// Built-in French text, used as the base table when French is selected and written into
        /// French.txt. Any key missing here falls back to English in Get. A change to a value here
        /// only reaches a file that is created afterwards or that lacks the key, since existing
        /// lines are kept.
        /// </summary>
        private static readonly Dictionary<string, string> French = new Dictionary<string, string>
        {
            {"menu_title","Menu créatif"},
            {"tab_favorites","Favoris"},{"tab_recents","Récents"},{"tab_all","Tout"},
            {"tab_weapons","Armes & Outils"},{"tab_armor","Armures & Équipement"},{"tab_consumables","Nourriture & Potions"},
            {"tab_materials","Matériaux"},{"tab_pieces","Construction"},{"tab_creatures","Créatures"},
            {"tab_bosses","Boss"},{"tab_dlc","DLC"},
            {"source_label","Origine"},{"source_all","Tout"},{"source_vanilla","Jeu"},{"source_mods","Mods"},
            {"search_placeholder","Rechercher par nom ou prefab…"},{"results","résultats"},{"empty_results","Aucun résultat pour cette recherche."},
            {"empty_favorites","Aucun favori pour l'instant.\nClic molette sur un élément, ou le losange du panneau de détails."},
            {"empty_recents","Rien d'utilisé pour l'instant."},
            {"details_empty","Sélectionne un élément pour voir ses détails et ses options."},
            {"favorite","favori"},
            {"health","Points de vie :"},{"quantity","Quantité"},{"quality","Qualité"},{"variant","Variante"},{"level","Étoiles"},{"stars_value","{0} / 6"},{"tamed","Apprivoisé"},
            {"yes","Oui"},{"no","Non"},{"max","Max"},
            {"action_give","Donner"},{"action_place","Poser au marteau"},{"action_spawn","Invoquer"},
            {"action_to_inventory","Mettre dans l'inventaire"},{"action_give_set","Donner l'ensemble complet"},
            {"action_place_decor","Poser au marteau"},
            {"hotbar_no_creatures","La barre rapide sert uniquement à poser au marteau : pas de créatures."},
            {"decor_remove","Retirer"},
            {"key_right_click","Clic droit"},{"key_middle_click","Clic molette"},
            {"hint_menu","Menu"},{"hint_remove","Retirer"},{"hint_undo","Annuler / Rétablir"},{"hint_hotbar","Barre rapide"},
            {"hotbar_label","Barre rapide"},
            {"hotbar_help","Glisse un élément ici, ou survole-le et appuie sur 1-8. Pose au marteau uniquement."},{"hotbar_assigned","{0} assigné à l'emplacement {1}"},
            {"hint","Clic : sélectionner   •   Double-clic / Entrée : utiliser   •   Clic droit : utiliser 1   •   Clic molette : favori   •   Glisser : barre rapide"},
            {"clear_inventory","Vider l'inventaire"},{"clear_confirm","Cliquer à nouveau pour confirmer"},
            {"inventory_cleared","{0} objet(s) retiré(s) de l'inventaire"},
            {"inventory_full","Inventaire plein !"},{"set_given","Ensemble : {0} / {1} pièces données"},
            {"need_hammer","Il te faut le Marteau Créatif dans ton inventaire."},
            {"undo_done","Annulé"},{"undo_empty","Rien à annuler"},
            {"redo_done","Rétabli"},{"redo_empty","Rien à rétablir"},
            {"no_access","Le menu créatif nécessite la commande nocost ou un monde sans coût de construction."},
            {"no_access_admin","Sur ce serveur, le menu créatif est réservé aux administrateurs."},
            {"server_no_mod","Ce serveur n'a pas Creative Menu : le Marteau Créatif risque de disparaître."},
            {"version_mismatch","Creative Menu : version du serveur {0}, la tienne {1}."},
            {"dlc_owned","Tu possèdes ce DLC"},{"dlc_not_owned","Tu ne possèdes pas ce DLC : l'objet est inutilisable"},
            {"hammer_name","Marteau Créatif"},
            {"hammer_description","Un marteau imprégné de magie bleue. Clic droit pour ouvrir le menu créatif."},
            {"tab_nature","Nature"},{"nature_bush","Buisson : {0}"},{"nature_gives","Récolte : {0}. Se pose partout au marteau."},
            {"switch_on","ON"},{"switch_off","OFF"},
            {"card_powers","Pouvoirs du joueur"},{"card_comfort","Confort & boss"},{"card_weather","Météo"},
            {"god","Mode dieu"},{"god_desc","Aucun dégât. Vie, endurance et eitr toujours au maximum."},
            {"ghost","Fantôme"},{"ghost_desc","Les créatures ne te remarquent pas."},
            {"fly","Vol"},{"fly_desc","Saut : monter   •   Ctrl : descendre   •   Course : plus vite"},
            {"fly_speed","Vitesse de vol"},{"fly_slow","Très lent"},{"fly_fast","Rapide"},{"fly_speed_reset","Vitesse par défaut"},
            {"rested","Reposé"},
            {"rested_none","Aucun"},{"rested_infinite","Infini"},{"minutes","{0} min"},
            {"rested_state_none","Pas reposé"},{"rested_state_forever","Reposé : permanent"},
            {"rested_state_left","Reposé : encore {0}"},
            {"boss_powers","Pouvoirs des boss"},
            {"boss_powers_desc","Choisis le pouvoir de n'importe quel boss : il reste actif sans limite de durée, jusqu'à ta mort ou ta déconnexion."},
            {"boss_power_none","Aucun"},
            {"weather_desc","Force la météo autour de toi. En multijoueur, toi seul la vois."},
            {"weather_auto","Automatique (météo normale)"},
            {"player_hint","Tout se coupe quand tu meurs, te déconnectes ou perds l'accès au menu créatif."},
            {"top_player","Joueur"},{"top_world","Environnement"},
            {"card_tools","Outils"},{"card_time_wind","Heure & vent"},{"card_world","Monde"},
            {"heal_title","Soins"},{"heal","Soigner complètement"},{"healed","Complètement soigné"},
            {"skills_title","Compétences"},{"skills_max","Tout au maximum"},{"skills_reset","Tout remettre à zéro"},
            {"skills_maxed","Toutes les compétences à 100"},{"skills_were_reset","Compétences remises à zéro"},
            {"map_title","Carte"},{"map_reveal","Révéler la carte"},{"map_hide","Cacher la carte"},
            {"map_revealed","Carte révélée"},{"map_hidden","Carte cachée"},
            {"map_teleport","Téléportation par la carte"},{"map_teleport_desc","Carte ouverte : Ctrl + clic molette pour t'y téléporter."},
            {"free_camera","Caméra libre"},
            {"photo_mode_desc","Mode photo : la caméra vole et l'interface disparaît. Clic gauche : cacher, clic droit : afficher. {0} pour revenir."},
            {"photo_hint_exit","Clic gauche : cacher l'interface   •   Clic droit : l'afficher\nAppuie sur {0} pour quitter la caméra libre"},
            {"key_backspace","Retour arrière"},{"key_escape","Échap"},
            {"key_enter","Entrée"},{"key_delete","Suppr"},{"key_space","Espace"},
            {"world_hint","Météo, heure et vent ne sont visibles que par toi. La carte Monde touche tout le serveur."},
            {"time_locked","Heure fixe"},
            {"time_locked_desc","Bloque l'heure de la journée sur l'heure ci-dessous."},
            {"time_of_day","Heure"},
            {"wind_forced","Vent forcé"},
            {"wind_forced_desc","Direction et force du vent au choix (pratique pour les bateaux)."},
            {"wind_direction","Direction"},{"wind_force","Force"},
            {"time_wind_note","Toi seul vois l'heure et le vent choisis ; l'heure réelle du monde ne change pas."},
            {"radius","Rayon"},
            {"kill_enemies","Tuer"},{"tame_all","Apprivoiser"},
            {"remove_drops","Nettoyer"},
            {"killed","{0} créature(s) tuée(s)"},{"tamed_count","{0} créature(s) apprivoisée(s)"},{"drops_removed","{0} objet(s) retiré(s) du sol"},
            {"bosses_defeated","Boss vaincus"},
            {"raids","Raids"},{"raid_started","Raid lancé"},{"raid_stop","Arrêter le raid"},{"raid_stopped","Raid arrêté"},
            {"world_admin_note","Touche tous les joueurs : tuer, apprivoiser et nettoyer dans le rayon, progression et raids."},
            {"world_not_admin","Réservé à l'hôte et aux admins du serveur."},
            {"credits","Creative Menu v{0} par ZenbeDor"},
            {"status_line","{0} : {1}"},
        };
    }
}
