/*
 * Entry point loaded by BepInEx: Awake binds every setting, prepares the language files and
 * applies each Harmony patch class of this assembly one by one. The static config entries and Log
 * are read across the mod, so Awake must run before they are used. Each frame Update hands control
 * to CreativeController. User data is saved with a blocking flush both on quit and when the plugin
 * object is destroyed, and destruction also removes the patches.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Creative Menu — point d'entrée BepInEx : réglages, patches Harmony et sauvegarde des données.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class CreativeMenuPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "community.valheim.creativemenu";
        public const string PluginName = "Creative Menu";
        public const string PluginVersion = "2.0.5";

        /// <summary>
        /// Set in Awake; Debug and the patch error messages write through it.
        /// </summary>
        internal static ManualLogSource Log;

        // ---- Configuration BepInEx (BepInEx/config/community.valheim.creativemenu.cfg) ----
        internal static ConfigEntry<float> WindowScale;      // échelle maximale de la fenêtre
        internal static ConfigEntry<bool> ShowStatus;
        /// <summary>
        /// Bound with a 1-100 range, so BepInEx keeps the value within those limits.
        /// </summary>
        internal static ConfigEntry<int> MaxSpawnCount;
        internal static ConfigEntry<int> HistorySize;
        internal static ConfigEntry<KeyCode> UndoKey;
        internal static ConfigEntry<KeyCode> RedoKey;
        internal static ConfigEntry<KeyCode> FreeCameraExitKey;
        internal static ConfigEntry<bool> AdminOnly;
        internal static ConfigEntry<bool> HideDecorParticles;
        internal static ConfigEntry<bool> HammerEffects;       // effets de l'arme source sur le Marteau Créatif
        internal static ConfigEntry<string> HammerEffectsSource;
        internal static ConfigEntry<LogMode> Logs;   // Light = allégé ; Full = complet

        /// <summary>Niveau de verbosité des logs : <see cref="Debug"/> selon ce réglage.</summary>
        public enum LogMode
        {
            /// <summary>Démarrage, avertissements et erreurs seulement.</summary>
            Light,
            /// <summary>Log complet : poses refusées, structure des objets posés, effets du marteau…</summary>
            Full
        }

        /// <summary>
        /// False while Logs is still unbound, so Debug stays silent before Awake has run.
        /// </summary>
        internal static bool FullLogs => Logs != null && Logs.Value == LogMode.Full;

        /// <summary>
        /// Log de diagnostic — n'écrit rien quand les logs complets sont coupés. Les avertissements
        /// et erreurs passent toujours par BepInEx.Logging.ManualLogSource.LogWarning/LogError.
        /// </summary>
        internal static void Debug(string message)
        {
            // Info-level only, so it is skipped whenever the mode is Light.
            if (FullLogs) Log.LogInfo(message);
        }

        private Harmony _harmony;
        /// <summary>
        /// Static handle to the running plugin, set first in Awake.
        /// </summary>
        internal static CreativeMenuPlugin Instance;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // The range 0.5-2 bounds the maximum scale; BepInEx keeps out-of-range values inside
            // it.
            WindowScale = Config.Bind("UI", "WindowScale", 1f, new ConfigDescription(
                "Échelle maximale de la fenêtre (elle est réduite automatiquement si l'écran est trop petit).",
                new AcceptableValueRange<float>(0.5f, 2f)));
            ShowStatus = Config.Bind("UI", "ShowStatus", true,
                "Affiche sous la minicarte l'état des interrupteurs de l'onglet Joueur (mode dieu, fantôme, vol...).");

            // Read by the hint line as Ctrl plus this key, so changing it changes the shown text
            // too.
            UndoKey = Config.Bind("Keys", "Undo", KeyCode.Z, "Ctrl + cette touche : annule la dernière pose ou le dernier retrait créatif.");
            RedoKey = Config.Bind("Keys", "Redo", KeyCode.Y, "Ctrl + cette touche : rétablit l'action annulée.");
            FreeCameraExitKey = Config.Bind("Keys", "FreeCameraExit", KeyCode.Backspace, "Quitte la caméra libre lancée depuis l'onglet Joueur.");
            MaxSpawnCount = Config.Bind("Gameplay", "MaxSpawnCount", 20,
                new ConfigDescription("Nombre maximum de créatures invoquées en une fois.", new AcceptableValueRange<int>(1, 100)));
            HistorySize = Config.Bind("Gameplay", "HistorySize", 50,
                new ConfigDescription("Nombre d'actions mémorisées pour annuler / rétablir.", new AcceptableValueRange<int>(1, 500)));
            HideDecorParticles = Config.Bind("Gameplay", "HideDecorParticles", true,
                "Cache les particules des objets posés au marteau (scintillement d'objet au sol...). false : garde les effets propres à certains objets (flamme, lueur).");
            HammerEffects = Config.Bind("CreativeHammer", "Effects", true,
                "Ajoute au Marteau Créatif les effets électriques d'une arme du jeu (redémarrage du jeu nécessaire).");
            HammerEffectsSource = Config.Bind("CreativeHammer", "EffectsSource", "SledgeDemolisher",
                "Nom de prefab de l'arme dont les effets sont copiés (par défaut le Démolisseur nain).");
            Logs = Config.Bind("Logs", "Mode", LogMode.Light,
                "Light : log allégé (démarrage, avertissements, erreurs). Full : log complet pour diagnostiquer un bug (poses refusées, structure des objets posés, effets du marteau...). Pour un rapport de bug, passe en Full, reproduis le problème et envoie BepInEx/LogOutput.log.");
            // Described as overridden by the server's value on a server.
            AdminOnly = Config.Bind("Server", "AdminOnly", false,
                "Sur un serveur : réserve le menu créatif aux administrateurs. Le réglage du serveur s'impose aux joueurs.");
            Lang.EnsureFiles();

            _harmony = new Harmony(PluginGuid);
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Scans every type in this assembly and patches only those marked with HarmonyPatch,
            // each in its own try so that one failing class is logged and the others are still
            // applied.
            foreach (Type type in assembly.GetTypes())
            {
                // Inherited attributes are ignored, so only classes carrying the attribute
                // themselves are patched.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                {
                    try { _harmony.CreateClassProcessor(type).Patch(); }
                    catch (Exception e) { Log.LogError("Échec du patch " + type.Name + " : " + e.Message); }
                }
            }
            // Logged at Info level, so it appears whatever the log mode.
            Log.LogInfo(PluginName + " " + PluginVersion + " chargé.");
        }

        /// <summary>
        /// Drives the creative features once per frame.
        /// </summary>
        private void Update() { CreativeController.Update(); }

        // Sauvegarde bloquante à la fermeture, pour ne rien perdre.
        private void OnApplicationQuit() { UserData.Flush(true); }

        private void OnDestroy()
        {
            // Saves here as well, so data is written even when the object goes away outside a
            // normal quit; UnpatchSelf removes only the patches made under this Harmony id.
            UserData.Flush(true);
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
