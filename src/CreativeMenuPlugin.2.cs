/*
 * Acts as the plugin entry point. On load, it binds every setting to the config file, prepares the
 * language files and applies each Harmony patch class in the assembly. After that, it passes each
 * frame to the creative controller and flushes user data when the game quits or the plugin is
 * destroyed. Other classes read the settings directly through these static entries.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class CreativeMenuPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also the Harmony instance id, so UnpatchSelf at shutdown removes only the
        /// patches made under it.
        /// </summary>
        public const string PluginGuid = "community.valheim.creativemenu";
        public const string PluginName = "Creative Menu";
        public const string PluginVersion = "2.0.2";

        internal static ManualLogSource Log;
        internal static ConfigEntry<float> WindowScale;
        internal static ConfigEntry<int> MaxSpawnCount;
        internal static ConfigEntry<int> HistorySize;
        internal static ConfigEntry<KeyCode> UndoKey;
        internal static ConfigEntry<KeyCode> RedoKey;
        internal static ConfigEntry<bool> AdminOnly;
        internal static ConfigEntry<bool> HideDecorParticles;
        internal static ConfigEntry<bool> HammerEffects;
        internal static ConfigEntry<string> HammerEffectsSource;
        internal static ConfigEntry<bool> HammerEffectsDebug;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            // BepInEx keeps ranged settings within their bounds: 0.5 to 2.0 for the scale here,
            // and below 1 to 100 for the spawn count and 1 to 500 for the history.
            WindowScale = Config.Bind("UI", "WindowScale", 1.0f,
                new ConfigDescription("Échelle maximale de la fenêtre (elle est réduite automatiquement si l'écran est trop petit).",
                    new AcceptableValueRange<float>(0.5f, 2.0f)));
            UndoKey = Config.Bind("Keys", "Undo", KeyCode.Z,
                "Ctrl + cette touche : annule la dernière pose ou le dernier retrait créatif.");
            RedoKey = Config.Bind("Keys", "Redo", KeyCode.Y,
                "Ctrl + cette touche : rétablit l'action annulée.");
            MaxSpawnCount = Config.Bind("Gameplay", "MaxSpawnCount", 20,
                new ConfigDescription("Nombre maximum de créatures invoquées en une fois.",
                    new AcceptableValueRange<int>(1, 100)));
            HistorySize = Config.Bind("Gameplay", "HistorySize", 50,
                new ConfigDescription("Nombre d'actions mémorisées pour annuler / rétablir.",
                    new AcceptableValueRange<int>(1, 500)));
            HideDecorParticles = Config.Bind("Gameplay", "HideDecorParticles", true,
                "Cache les particules des objets posés au marteau (scintillement d'objet au sol...). false : garde les effets propres à certains objets (flamme, lueur).");
            HammerEffects = Config.Bind("CreativeHammer", "Effects", true,
                "Ajoute au Marteau Créatif les effets électriques d'une arme du jeu (redémarrage du jeu nécessaire).");
            HammerEffectsSource = Config.Bind("CreativeHammer", "EffectsSource", "SledgeDemolisher",
                "Nom de prefab de l'arme dont les effets sont copiés (par défaut le Démolisseur nain).");
            HammerEffectsDebug = Config.Bind("CreativeHammer", "EffectsDebug", false,
                "Écrit dans le log la structure de l'arme source (lignes [Effets]) pour diagnostiquer la copie des effets.");
            AdminOnly = Config.Bind("Server", "AdminOnly", false,
                "Sur un serveur : réserve le menu créatif aux administrateurs. Le réglage du serveur s'impose aux joueurs.");

            // The language files are prepared before any patch is applied.
            Lang.EnsureFiles();

            _harmony = new Harmony(PluginGuid);
            // Each class marked with HarmonyPatch is processed on its own, so a failing patch is
            // logged and the remaining classes are still patched.
            foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                try { _harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception ex) { Log.LogError("Échec du patch " + type.Name + " : " + ex.Message); }
            }
            Log.LogInfo(PluginName + " " + PluginVersion + " chargé.");
        }

        /// <summary>
        /// Unity calls this every frame, and the per-frame creative logic is handed to
        /// CreativeController.Update.
        /// </summary>
        private void Update()
        {
            CreativeController.Update();
        }

        private void OnApplicationQuit()
        {
            // Flush(true) is called on both quit and destroy, so pending data is written whichever
            // shutdown path runs first.
            UserData.Flush(true);
        }

        private void OnDestroy()
        {
            UserData.Flush(true);
            // The null check skips unpatching if Awake never reached the point where the Harmony
            // instance is created.
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
