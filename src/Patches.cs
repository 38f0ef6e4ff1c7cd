/*
 * Hooks game methods with Harmony and routes their results into the creative-mode classes. This
 * covers opening the hammer menu, muting input while typing, swapping piece lists and placements,
 * and logging removals. It also snapshots vanilla prefabs before registering the creative hammer,
 * syncs settings on network start and spawn, handles floating decor and adds creature level
 * visuals. Prefixes that return false skip the game's method. Most postfixes overwrite __result
 * only when a creative value exists and otherwise leave vanilla behaviour alone. PlacePiece and
 * RemovePiece carry data from prefix to postfix through __state, so records match what the game
 * actually completed.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu;

// Hammer equip: F opens the creative menu instead of the piece selection
[HarmonyPatch(typeof(InventoryGui), "Awake")]
internal static class InventoryGuiAwakePatch
{
    /// <summary>
    /// Hands the freshly woken inventory screen to CreativeMenuUI.
    /// </summary>
    private static void Postfix() => CreativeMenuUI.OnInventoryAwake();
}

[HarmonyPatch(typeof(InventoryGui), "Hide")]
internal static class InventoryGuiHidePatch
{
    /// <summary>
    /// Closing the inventory always closes the creative menu too.
    /// </summary>
    private static void Postfix() => CreativeMenuUI.Close(false);
}

[HarmonyPatch(typeof(InventoryGui), "Show")]
internal static class InventoryGuiShowPatch
{
    /// <summary>
    /// As a prefix, this runs before the inventory's own Show logic.
    /// </summary>
    private static void Prefix() => CreativeMenuUI.OnInventoryShow();
}

[HarmonyPatch(typeof(Hud), "TogglePieceSelection")]
internal static class HudTogglePieceSelectionPatch
{
    /// <summary>
    /// Returning true lets the vanilla toggle run. Without the creative hammer nothing changes, and
    /// in free-fly the toggle is always swallowed. Otherwise the vanilla toggle is skipped only
    /// when RequestOpenFromHammer returns true.
    /// </summary>
    private static bool Prefix()
    {
        if (!CreativeHammer.IsEquippedByLocalPlayer()) return true;
        if (GameCamera.InFreeFly()) return false;
        return !CreativeMenuUI.RequestOpenFromHammer();
    }
}

// Hotkeys: keep the game quiet while typing
[HarmonyPatch(typeof(Player), "TakeInput")]
internal static class PlayerTakeInputPatch
{
    /// <summary>
    /// While CreativeMenuUI reports typing, the player is told it may not take input.
    /// </summary>
    private static void Postfix(ref bool __result)
    {
        if (CreativeMenuUI.IsTyping) __result = false;
    }
}

[HarmonyPatch(typeof(ZInput), "GetButtonDown", new[] { typeof(string) })]
internal static class ZInputButtonDownPatch
{
    // The three ZInput patches share one rule: a pressed result is turned off while typing, so
    // keystrokes in a text field don't also fire game bindings. Unpressed results are left alone.
    private static void Postfix(ref bool __result)
    {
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

[HarmonyPatch(typeof(Player), "UseHotbarItem")]
internal static class PlayerUseHotbarItemPatch
{
    /// <summary>
    /// Only the local player's hotbar is redirected. When UseCreativeHotbar handles the slot index
    /// it returns true, and the game's own hotbar use is skipped.
    /// </summary>
    private static bool Prefix(Player __instance, int index)
    {
        if (__instance != Player.m_localPlayer) return true;
        return !CreativeController.UseCreativeHotbar(index);
    }
}

// Build menu
[HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
internal static class PieceTableUpdateAvailablePatch
{
    private static void Postfix(PieceTable __instance)
    {
        // Runs after the game builds its available pieces, so CreativeBuild works on the finished
        // list.
        CreativeBuild.FillAvailable(__instance);
    }
}

[HarmonyPatch(typeof(PieceTable), "GetSelectedPiece")]
internal static class PieceTableGetSelectedPiecePatch
{
    /// <summary>
    /// The three selection getters report CreativeBuild's piece or list whenever it is non-null, so
    /// callers see the creative selection. A null keeps the vanilla answer.
    /// </summary>
    private static void Postfix(PieceTable __instance, ref Piece __result)
    {
        Piece own = CreativeBuild.CurrentPiece(__instance);
        if (own != null) __result = own;
    }
}

[HarmonyPatch(typeof(PieceTable), "GetSelectedPrefab")]
internal static class PieceTableGetSelectedPrefabPatch
{
    private static void Postfix(PieceTable __instance, ref GameObject __result)
    {
        Piece own = CreativeBuild.CurrentPiece(__instance);
        if (own != null) __result = own.gameObject;
    }
}

[HarmonyPatch(typeof(PieceTable), "GetPiecesInSelectedCategory")]
internal static class PieceTableGetPiecesPatch
{
    private static void Postfix(PieceTable __instance, ref System.Collections.Generic.List<Piece> __result)
    {
        var own = CreativeBuild.CurrentPieceList(__instance);
        if (own != null) __result = own;
    }
}

// Placement: swap proxy -> real prefab at spawn time
[HarmonyPatch(typeof(Player), "PlacePiece")]
internal static class PlayerPlacePiecePatch
{
    /// <summary>
    /// There are three outcomes. With no real prefab mapped, a proxy is blocked and any other piece
    /// places normally. A real prefab without a Piece component is spawned directly and the game's
    /// placement skipped. Otherwise the ref parameter is swapped so the game places the real
    /// prefab, its name goes into __state and capture begins.
    /// </summary>
    private static bool Prefix(ref Piece piece, Vector3 pos, Quaternion rot, out string __state)
    {
        __state = null;
        if (!CreativeBuild.TryGetRealPrefab(piece, out GameObject real))
            return !CreativeBuild.IsProxy(piece);
        Piece realPiece = real.GetComponent<Piece>();
        if (realPiece == null) { CreativeBuild.SpawnRaw(real, pos, rot); return false; }
        piece = realPiece;
        __state = real.name;
        CreativeBuild.BeginCapture();
        return true;
    }

    /// <summary>
    /// __state is only non-null after BeginCapture ran, so every EndCapture pairs with one begin.
    /// The raw-spawn and blocked paths never reach it.
    /// </summary>
    private static void Postfix(Vector3 pos, Quaternion rot, string __state)
    {
        if (__state != null) CreativeBuild.EndCapture(__state, pos, rot);
    }
}

[HarmonyPatch(typeof(Piece), "Awake")]
internal static class PieceAwakePatch
{
    private static void Postfix(Piece __instance) => CreativeBuild.OnPieceAwake(__instance);
}

[HarmonyPatch(typeof(Player), "InGhostMode")]
internal static class PlayerInGhostModePatch
{
    /// <summary>
    /// Only a false result is changed, so the game's own ghost mode always stands and RemoteGhost
    /// can only add to it.
    /// </summary>
    private static void Postfix(Player __instance, ref bool __result)
    {
        if (!__result) __result = PlayerCheats.RemoteGhost(__instance);
    }
}

[HarmonyPatch(typeof(Minimap), "OnMapMiddleClick")]
internal static class MinimapMiddleClickPatch
{
    /// <summary>
    /// When TryMapTeleport handles the click it returns true and the map's own middle-click
    /// handling is skipped.
    /// </summary>
    private static bool Prefix(Minimap __instance) => !PlayerCheats.TryMapTeleport(__instance);
}

[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
internal static class PlayerUpdatePlacementGhostPatch
{
    /// <summary>
    /// Priority.Last runs this after other postfixes on the method, so it sees the state they left
    /// behind.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(Player __instance) => CreativeBuild.AfterUpdatePlacementGhost(__instance);
}

[HarmonyPatch(typeof(Plant), "UpdateHealth")]
internal static class PlantUpdateHealthPatch
{
    /// <summary>
    /// Runs after other prefixes, immediately before the game's UpdateHealth.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    private static void Prefix(Plant __instance) => CreativeBuild.BeforeUpdateHealth(__instance);
}

[HarmonyPatch(typeof(Player), "TryPlacePiece")]
internal static class PlayerTryPlacePiecePatch
{
    /// <summary>
    /// __runOriginal tells ModCompat whether the game's method ran or another prefix skipped it.
    /// The result may be changed through the ref.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(Player __instance, Piece piece, ref bool __result, bool __runOriginal)
    {
        ModCompat.TryPlacePieceFallback(__instance, piece, ref __result, __runOriginal);
    }
}

[HarmonyPatch(typeof(Plant), "Awake")]
internal static class PlantAwakePatch
{
    private static void Postfix(Plant __instance) => CreativeBuild.OnPlantAwake(__instance);
}

[HarmonyPatch(typeof(Player), "RemovePiece")]
internal static class PlayerRemovePiecePatch
{
    /// <summary>
    /// A snapshot of the hovered piece taken before the call, because the removal may destroy the
    /// object.
    /// </summary>
    internal sealed class State { public string Prefab; public Vector3 Position; public Quaternion Rotation; }

    /// <summary>
    /// Outside creative mode, or with no hovered piece, __state stays null and the postfix records
    /// nothing.
    /// </summary>
    private static void Prefix(Player __instance, out State __state)
    {
        __state = null;
        if (!CreativeBuild.IsActive(__instance)) return;
        Piece piece = __instance.GetHoveringPiece();
        if (piece == null) return;
        __state = new State { Prefab = Utils.GetPrefabName(piece.gameObject), Position = piece.transform.position, Rotation = piece.transform.rotation };
    }

    private static void Postfix(bool __result, State __state)
    {
        // Only a removal the game reports as successful is logged.
        if (__result && __state != null)
            History.RecordRemoved(__state.Prefab, __state.Position, __state.Rotation);
    }
}

// Registration: remember the vanilla prefabs, then add the creative hammer
[HarmonyPatch(typeof(ObjectDB), "Awake")]
internal static class ObjectDBAwakePatch
{
    /// <summary>
    /// Priority.First takes the snapshot before any other prefix runs, so entries added by later
    /// prefixes are not in it. The postfix then registers the hammer.
    /// </summary>
    [HarmonyPriority(Priority.First)]
    private static void Prefix(ObjectDB __instance) => VanillaRegistry.Snapshot(__instance.m_items);

    private static void Postfix(ObjectDB __instance) => CreativeHammer.RegisterInObjectDB(__instance);
}

[HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
internal static class ObjectDBCopyOtherDBPatch
{
    /// <summary>
    /// The hammer is registered after CopyOtherDB as well as after Awake.
    /// </summary>
    private static void Postfix(ObjectDB __instance) => CreativeHammer.RegisterInObjectDB(__instance);
}

[HarmonyPatch(typeof(ZNetScene), "Awake")]
internal static class ZNetSceneAwakePatch
{
    [HarmonyPriority(Priority.First)]
    private static void Prefix(ZNetScene __instance) => VanillaRegistry.Snapshot(__instance.m_prefabs);

    private static void Postfix(ZNetScene __instance) => CreativeHammer.RegisterInZNetScene(__instance);
}

[HarmonyPatch(typeof(ZNet), "Awake")]
internal static class ZNetAwakePatch
{
    private static void Postfix()
    {
        // Each time a ZNet wakes, sync handlers are registered and the undo history is emptied, so
        // entries don't carry into the next session.
        ServerSync.Register();
        History.Clear();
    }
}

[HarmonyPatch(typeof(Player), "OnSpawned")]
internal static class PlayerOnSpawnedPatch
{
    private static void Postfix(Player __instance)
    {
        // Only the local player's spawn asks the server for settings.
        if (__instance == Player.m_localPlayer) ServerSync.RequestFromServer();
    }
}

// Floating decor: build menu, demolisher, pickup blocks
[HarmonyPatch(typeof(ItemDrop), "Awake")]
internal static class ItemDropAwakePatch
{
    private static void Postfix(ItemDrop __instance)
    {
        CreativeDecor.OnItemAwake(__instance);
    }
}

[HarmonyPatch(typeof(ItemDrop), "IsPiece")]
internal static class ItemDropIsPiecePatch
{
    private static void Postfix(ItemDrop __instance, ref bool __result)
    {
        // A false result becomes true for decor, so decor counts as a piece wherever IsPiece is
        // checked.
        if (!__result && CreativeDecor.IsDecor(__instance)) __result = true;
    }
}

[HarmonyPatch(typeof(ItemDrop), "SlowUpdate")]
internal static class ItemDropSlowUpdatePatch
{
    private static bool Prefix(ItemDrop __instance)
    {
        // Decor skips SlowUpdate entirely. Other items run it normally.
        return !CreativeDecor.IsDecor(__instance);
    }
}

[HarmonyPatch(typeof(ItemDrop), "CanPickup")]
internal static class ItemDropCanPickupPatch
{
    private static void Postfix(ItemDrop __instance, ref bool __result)
    {
        // Decor can never be picked up: a true result is turned off.
        if (__result && CreativeDecor.IsDecor(__instance)) __result = false;
    }
}

[HarmonyPatch(typeof(ItemDrop), "Interact")]
internal static class ItemDropInteractPatch
{
    private static bool Prefix(ItemDrop __instance, ref bool __result)
    {
        // For decor, the game's Interact is skipped and the call reports false.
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
        // Decor replaces the game's hover text entirely.
        if (CreativeDecor.IsDecor(__instance)) __result = CreativeDecor.HoverText(__instance);
    }
}

// Creature levels
[HarmonyPatch(typeof(LevelEffects), "SetupLevelVisualization")]
internal static class LevelEffectsSetupPatch
{
    private static void Postfix(LevelEffects __instance, int level) => CreatureLevels.ApplyVisual(__instance, level);
}

[HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
internal static class EnemyHudUpdatePatch
{
    private static void Postfix(EnemyHud __instance) => CreatureLevels.UpdateStars(__instance);
}

[HarmonyPatch(typeof(LevelEffects), "GetColorChanges")]
internal static class LevelEffectsColorPatch
{
    private static void Postfix(LevelEffects __instance, ref float hue, ref float saturation, ref float value)
    {
        // The values are passed by ref, so CreatureLevels adjusts the colour shift the game
        // computed.
        CreatureLevels.ColorChanges(__instance, ref hue, ref saturation, ref value);
    }
}

// Ragdoll
[HarmonyPatch(typeof(Character), "OnRagdollCreated")]
internal static class CharacterRagdollPatch
{
    /// <summary>
    /// Patched on both Character and Humanoid, both routing to the same handler.
    /// </summary>
    private static void Postfix(Character __instance, Ragdoll ragdoll) => CreatureLevels.OnRagdollCreated(__instance, ragdoll);
}

[HarmonyPatch(typeof(Humanoid), "OnRagdollCreated")]
internal static class HumanoidRagdollPatch
{
    private static void Postfix(Humanoid __instance, Ragdoll ragdoll) => CreatureLevels.OnRagdollCreated(__instance, ragdoll);
}

[HarmonyPatch(typeof(Ragdoll), "Start")]
internal static class RagdollStartPatch
{
    private static void Postfix(Ragdoll __instance) => CreatureLevels.OnRagdollStart(__instance);
}

[HarmonyPatch(typeof(Character), "SetupMaxHealth")]
internal static class CharacterSetupMaxHealthPatch
{
    /// <summary>
    /// ApplyCustomVisual runs on Awake and again after SetupMaxHealth, so the visual is reapplied
    /// once health setup has run.
    /// </summary>
    private static void Postfix(Character __instance) => CreatureLevels.ApplyCustomVisual(__instance);
}

[HarmonyPatch(typeof(Character), "Awake")]
internal static class CharacterAwakePatch
{
    private static void Postfix(Character __instance) => CreatureLevels.ApplyCustomVisual(__instance);
}
