/*
 * Harmony hooks that forward game events to the mod's own classes. The inventory window's Awake,
 * Show and Hide drive the creative menu's lifetime. Right-clicking with the creative hammer opens
 * the menu, and the quick bar can take over the hotbar. While IsTyping is set, player and ZInput
 * button queries report false. Building asks CreativeBuild for its selection and real prefab, and
 * PlacePiece and RemovePiece are bracketed to feed the undo history. Other hooks snapshot the game
 * catalogs before the hammer is added, register server sync on each network start, and route
 * ground decor items and starred creatures to their handlers.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    // ---- InventoryGui : réinitialisation hors-session + fermeture propre ----

    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    internal static class InventoryGuiAwakePatch
    {
        private static void Postfix()
        {
            // Runs after each InventoryGui instance wakes, so the menu can reset state tied to the
            // previous one.
            CreativeMenuUI.OnInventoryAwake();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    internal static class InventoryGuiHidePatch
    {
        private static void Postfix()
        {
            // Runs after every Hide, so the creative menu never stays open once the inventory
            // window is gone.
            CreativeMenuUI.Close(false);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Show")]
    internal static class InventoryGuiShowPatch
    {
        private static void Prefix()
        {
            // A prefix, so the menu reacts before the window's own Show code runs.
            CreativeMenuUI.OnInventoryShow();
        }
    }

    // ---- Marteau : ouvrir le menu avec la touche de pose (par défaut clic droit) ----

    [HarmonyPatch(typeof(Hud), "TogglePieceSelection")]
    internal static class HudTogglePieceSelectionPatch
    {
        private static bool Prefix()
        {
            // Returning false skips the game's piece selection. That happens only when the local
            // player has the creative hammer equipped and the menu agrees to open; otherwise the
            // normal piece selection appears.
            if (!CreativeHammer.IsEquippedByLocalPlayer()) return true;
            return !CreativeMenuUI.RequestOpenFromHammer();
        }
    }

    // ---- Entrées du joueur bloquées pendant la saisie dans le menu ----

    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class PlayerTakeInputPatch
    {
        private static void Postfix(ref bool __result)
        {
            // While the menu's text field is focused, the player is told to take no input, so
            // typed letters don't move or act.
            if (CreativeMenuUI.IsTyping) __result = false;
        }
    }

    [HarmonyPatch(typeof(ZInput), "GetButtonDown", new[] { typeof(string) })]
    internal static class ZInputButtonDownPatch
    {
        private static void Postfix(ref bool __result)
        {
            // These three hooks only turn true into false, never the reverse, and they cover only
            // the overloads that take a button name.
            if (__result && CreativeMenuUI.IsTyping) __result = false;
        }
    }

    [HarmonyPatch(typeof(ZInput), "GetButton", new[] { typeof(string) })]
    internal static class ZInputButtonPatch
    {
        private static void Postfix(ref bool __result)
        {
            if (__result && CreativeMenuUI.IsTyping) __result = false;
        }
    }

    [HarmonyPatch(typeof(ZInput), "GetButtonUp", new[] { typeof(string) })]
    internal static class ZInputButtonUpPatch
    {
        private static void Postfix(ref bool __result)
        {
            if (__result && CreativeMenuUI.IsTyping) __result = false;
        }
    }

    // ---- Barre rapide : interceptée pour le joueur local ----

    [HarmonyPatch(typeof(Player), "UseHotbarItem")]
    internal static class PlayerUseHotbarItemPatch
    {
        private static bool Prefix(Player __instance, int index)
        {
            // Other players' hotbar use is left alone. For the local player, a true result from
            // UseCreativeHotbar means the slot was handled and the game's hotbar is skipped.
            if (__instance != Player.m_localPlayer) return true;
            return !CreativeController.UseCreativeHotbar(index);
        }
    }

    // ---- Construction au marteau créatif ----

    [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
    internal static class PieceTableUpdateAvailablePatch
    {
        private static void Postfix(PieceTable __instance)
        {
            // Runs after the game rebuilds its list of available pieces, so the creative entries
            // are added to the final list.
            CreativeBuild.FillAvailable(__instance);
        }
    }

    [HarmonyPatch(typeof(PieceTable), "GetSelectedPiece")]
    internal static class PieceTableGetSelectedPiecePatch
    {
        private static void Postfix(PieceTable __instance, ref Piece __result)
        {
            // A null result from CurrentPiece leaves the game's selection untouched; otherwise the
            // creative piece replaces it. The next two hooks follow the same rule for the prefab
            // and the category list.
            Piece piece = CreativeBuild.CurrentPiece(__instance);
            if (piece != null) __result = piece;
        }
    }

    [HarmonyPatch(typeof(PieceTable), "GetSelectedPrefab")]
    internal static class PieceTableGetSelectedPrefabPatch
    {
        private static void Postfix(PieceTable __instance, ref GameObject __result)
        {
            Piece piece = CreativeBuild.CurrentPiece(__instance);
            if (piece != null) __result = piece.gameObject;
        }
    }

    [HarmonyPatch(typeof(PieceTable), "GetPiecesInSelectedCategory")]
    internal static class PieceTableGetPiecesPatch
    {
        private static void Postfix(PieceTable __instance, ref List<Piece> __result)
        {
            List<Piece> list = CreativeBuild.CurrentPieceList(__instance);
            if (list != null) __result = list;
        }
    }

    // Un prefab sans composant Piece est créé directement.
    [HarmonyPatch(typeof(Player), "PlacePiece")]
    internal static class PlayerPlacePiecePatch
    {
        /// <summary>
        /// Carries the real prefab's name from the prefix to the postfix. A null value means there
        /// is nothing to record.
        /// </summary>
        internal sealed class State
        {
            public string Prefab;
        }

        private static bool Prefix(ref Piece piece, Vector3 pos, Quaternion rot, out State __state)
        {
            __state = null;
            if (!CreativeBuild.TryGetRealPrefab(piece, out GameObject real)) return true;
            Piece real_piece = real.GetComponent<Piece>();
            if (real_piece == null)
            {
                CreativeBuild.SpawnRaw(real, pos, rot);
                return false;
            }
            piece = real_piece;
            __state = new State { Prefab = real.name };
            // Started before the original method runs so that anything it creates can be paired
            // with EndCapture in the postfix.
            CreativeBuild.BeginCapture();
            return true;
        }

        private static void Postfix(Vector3 pos, Quaternion rot, State __state)
        {
            // Postfixes run even when the prefix skipped the original, and the null state keeps a
            // direct spawn from reaching EndCapture.
            if (__state != null) CreativeBuild.EndCapture(__state.Prefab, pos, rot);
        }
    }

    // ---- Construction : pièces, plantes et retrait au marteau ----

    [HarmonyPatch(typeof(Piece), "Awake")]
    internal static class PieceAwakePatch
    {
        private static void Postfix(Piece __instance)
        {
            // Every new piece is reported, whatever created it; filtering is left to OnPieceAwake.
            CreativeBuild.OnPieceAwake(__instance);
        }
    }

    [HarmonyPatch(typeof(Plant), "Awake")]
    internal static class PlantAwakePatch
    {
        private static void Postfix(Plant __instance)
        {
            // Same as for pieces, for every plant that wakes.
            CreativeBuild.OnPlantAwake(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), "RemovePiece")]
    internal static class PlayerRemovePiecePatch
    {
        internal sealed class State
        {
            public string Prefab;
            public Vector3 Position;
            public Quaternion Rotation;
        }

        private static void Prefix(Player __instance, out State __state)
        {
            // The prefab, position and rotation must be read before the original runs, because
            // after a removal the hovered piece no longer exists. This happens only while
            // CreativeBuild reports the player as active.
            __state = null;
            if (!CreativeBuild.IsActive(__instance)) return;
            Piece piece = __instance.GetHoveringPiece();
            if (piece == null) return;
            __state = new State
            {
                Prefab = Utils.GetPrefabName(piece.gameObject),
                Position = piece.transform.position,
                Rotation = piece.transform.rotation
            };
        }

        // Seul un retrait réussi entre dans l'historique.
        private static void Postfix(bool __result, State __state)
        {
            if (__result && __state != null) History.RecordRemoved(__state.Prefab, __state.Position, __state.Rotation);
        }
    }

    // ---- Catalogue : instantané des prefabs du jeu et ajout du marteau créatif ----

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDBAwakePatch
    {
        [HarmonyPriority(Priority.First)]
        private static void Prefix(ObjectDB __instance)
        {
            // Priority.First puts this prefix ahead of lower-priority prefixes, so the snapshot
            // records the item list before they or Awake can change it.
            VanillaRegistry.Snapshot(__instance.m_items);
        }

        private static void Postfix(ObjectDB __instance)
        {
            // Registered after Awake so the database has already built its own state.
            CreativeHammer.RegisterInObjectDB(__instance);
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDBCopyOtherDBPatch
    {
        private static void Postfix(ObjectDB __instance)
        {
            // Copying another database can replace the item list, so the hammer is registered
            // again afterwards.
            CreativeHammer.RegisterInObjectDB(__instance);
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetSceneAwakePatch
    {
        [HarmonyPriority(Priority.First)]
        private static void Prefix(ZNetScene __instance)
        {
            // Same ordering as for ObjectDB: the prefab list is snapshotted first, and the hammer
            // is added in the postfix.
            VanillaRegistry.Snapshot(__instance.m_prefabs);
        }

        private static void Postfix(ZNetScene __instance)
        {
            CreativeHammer.RegisterInZNetScene(__instance);
        }
    }

    // ---- Synchronisation multijoueur ----

    // Enregistrement de la synchronisation, et réinitialisation de l'historique.
    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ZNetAwakePatch
    {
        private static void Postfix()
        {
            // Runs once for each new network instance. Clearing the history then keeps undo from
            // reaching pieces placed in an earlier session.
            ServerSync.Register();
            History.Clear();
        }
    }

    // Le joueur local demande la synchronisation au serveur à son apparition.
    [HarmonyPatch(typeof(Player), "OnSpawned")]
    internal static class PlayerOnSpawnedPatch
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player's spawn sends the request, so creatures and other players
            // spawning trigger nothing.
            if (__instance == Player.m_localPlayer) ServerSync.RequestFromServer();
        }
    }

    // ---- Objets de décor au sol : pas de ramassage ----

    [HarmonyPatch(typeof(ItemDrop), "Awake")]
    internal static class ItemDropAwakePatch
    {
        private static void Postfix(ItemDrop __instance)
        {
            // Every dropped item is reported, so CreativeDecor can recognise decor items when they
            // are created.
            CreativeDecor.OnItemAwake(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "IsPiece")]
    internal static class ItemDropIsPiecePatch
    {
        private static void Postfix(ItemDrop __instance, ref bool __result)
        {
            // Only ever turns false into true: decor items are reported as pieces, and other items
            // keep the game's answer.
            if (!__result && CreativeDecor.IsDecor(__instance)) __result = true;
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "SlowUpdate")]
    internal static class ItemDropSlowUpdatePatch
    {
        private static bool Prefix(ItemDrop __instance)
        {
            // Skips the whole periodic update for decor items, while other items run it as usual.
            return !CreativeDecor.IsDecor(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "CanPickup")]
    internal static class ItemDropCanPickupPatch
    {
        private static void Postfix(ItemDrop __instance, ref bool __result)
        {
            // Decor items can never be picked up, even when the game would allow it.
            if (__result && CreativeDecor.IsDecor(__instance)) __result = false;
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "Interact")]
    internal static class ItemDropInteractPatch
    {
        private static bool Prefix(ItemDrop __instance, ref bool __result)
        {
            // For decor items, interaction returns false and the original never runs, so nothing
            // can be taken by using them.
            if (!CreativeDecor.IsDecor(__instance)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(ItemDrop), "GetHoverText")]
    internal static class ItemDropHoverTextPatch
    {
        private static void Postfix(ItemDrop __instance, ref string __result)
        {
            // The game's hover text is fully replaced for decor items.
            if (CreativeDecor.IsDecor(__instance)) __result = CreativeDecor.HoverText(__instance);
        }
    }

    // ---- Créatures à étoiles ----

    [HarmonyPatch(typeof(LevelEffects), "SetupLevelVisualization")]
    internal static class LevelEffectsSetupPatch
    {
        private static void Postfix(LevelEffects __instance, int level)
        {
            // Receives the level the game is visualising, so custom star levels can adjust the
            // visuals after the game's own setup.
            CreatureLevels.ApplyVisual(__instance, level);
        }
    }

    [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
    internal static class EnemyHudUpdatePatch
    {
        private static void Postfix(EnemyHud __instance)
        {
            // Runs after the game refreshes the enemy overhead displays, so the star display set
            // here is not overwritten in the same frame.
            CreatureLevels.UpdateStars(__instance);
        }
    }

    [HarmonyPatch(typeof(LevelEffects), "GetColorChanges")]
    internal static class LevelEffectsColorPatch
    {
        private static void Postfix(LevelEffects __instance, ref float hue, ref float saturation, ref float value)
        {
            // The colour shift values are passed by reference, so CreatureLevels can change the
            // final hue, saturation and value.
            CreatureLevels.ColorChanges(__instance, ref hue, ref saturation, ref value);
        }
    }

    [HarmonyPatch(typeof(Character), "OnRagdollCreated")]
    internal static class CharacterRagdollPatch
    {
        private static void Postfix(Character __instance, Ragdoll ragdoll)
        {
            // Lets the corpse carry over the creature's level visuals.
            CreatureLevels.OnRagdollCreated(__instance, ragdoll);
        }
    }

    // Le ragdoll des humanoïdes passe par leur override, pas par celui de Character.
    [HarmonyPatch(typeof(Humanoid), "OnRagdollCreated")]
    internal static class HumanoidRagdollPatch
    {
        private static void Postfix(Humanoid __instance, Ragdoll ragdoll)
        {
            CreatureLevels.OnRagdollCreated(__instance, ragdoll);
        }
    }

    [HarmonyPatch(typeof(Ragdoll), "Start")]
    internal static class RagdollStartPatch
    {
        private static void Postfix(Ragdoll __instance)
        {
            // Runs when a ragdoll starts, after creation, as a second chance to apply the visuals.
            CreatureLevels.OnRagdollStart(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "SetupMaxHealth")]
    internal static class CharacterSetupMaxHealthPatch
    {
        private static void Postfix(Character __instance)
        {
            // Called both here and after Awake, so ApplyCustomVisual runs again each time max
            // health is set up and must handle repeated calls.
            CreatureLevels.ApplyCustomVisual(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "Awake")]
    internal static class CharacterAwakePatch
    {
        private static void Postfix(Character __instance)
        {
            CreatureLevels.ApplyCustomVisual(__instance);
        }
    }
}
