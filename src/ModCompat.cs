/*
 * Lets creative placements work alongside optional companion add-ons, reaching them only by
 * reflection so nothing breaks when they are absent. One helper completes a piece placement that
 * otherwise did not happen. The other, called after a creative placement, clears a planted flag
 * that a companion add-on stores in the object's network data. The reflected key is looked up once
 * and cached.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Bridges to the optional mods this mod shares the hammer with (Gravestone Tombstones, Groundwork).
    /// Everything is reached through reflection: if the mod is absent each helper does nothing.
    /// </summary>
    internal static class ModCompat
    {
        // ---------------------------------------------------------------- Gravestone Tombstones ----

        /// <summary>
        /// When the original placement was skipped or failed while the creative hammer is selected,
        /// places the creative piece at the placement ghost's position and reports success.
        /// </summary>
        internal static void TryPlacePieceFallback(Player player, Piece piece, ref bool result, bool runOriginal)
        {
            // Acts only when the normal placement was skipped and reported no success, and only
            // for the local player.
            if (runOriginal || result || player == null || player != Player.m_localPlayer) return;
            if (!CreativeBuild.IsActive(player) || !CreativeBuild.IsProxy(piece)) return;

            // Without a valid placement ghost nothing is placed and result stays false.
            if (!CreativeBuild.IsPlacementValid(player, out GameObject ghost)) return;

            player.PlacePiece(piece, ghost.transform.position, ghost.transform.rotation, true, true);
            result = true;
        }

        // ------------------------------------------------------------------ Groundwork ---------------

        private static bool _groundworkChecked;
        private static object _groundworkPlantedKey;

        /// <summary>
        /// Groundwork marks the objects it considers planted in their ZDO; creative placements must behave like
        /// any other plant, so that flag is cleared once it has been recorded. Null when Groundwork is absent.
        /// </summary>
        private static object GroundworkPlantedKey
        {
            get
            {
                if (_groundworkChecked) return _groundworkPlantedKey;
                // Set before the lookup so a missing add-on or a failed lookup is not retried on
                // every placement; the cached null then turns the helper off.
                _groundworkChecked = true;
                try
                {
                    var systemType = AccessTools.TypeByName("Groundwork.CultivationSystem");
                    var field = systemType != null ? AccessTools.Field(systemType, "PlantedKey") : null;
                    _groundworkPlantedKey = field != null ? field.GetValue(null) : null;
                }
                catch (Exception ex)
                {
                    CreativeMenuPlugin.Log.LogWarning("Compatibilité Groundwork : " + ex.Message);
                    _groundworkPlantedKey = null;
                }
                return _groundworkPlantedKey;
            }
        }

        internal static void AfterCreativePlacement(GameObject placed)
        {
            if (placed == null) return;
            if (placed.GetComponent<Pickable>() == null) return;

            var nview = placed.GetComponent<ZNetView>();
            // Only the owner of a valid network view writes its ZDO.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

            var zdo = nview.GetZDO();
            var key = GroundworkPlantedKey;
            if (key == null) return;
            // The key may be an int or a string, and the matching ZDO overload reads the flag; a
            // key of any other type counts as not planted.
            bool planted = key is int i ? zdo.GetBool(i, false) : key is string s && zdo.GetBool(s, false);
            if (!planted) return;

            if (key is int ki) zdo.Set(ki, false);
            else zdo.Set((string)key, false);
            // After clearing the flag, every client is told the object is not picked.
            nview.InvokeRPC(ZNetView.Everybody, "RPC_SetPicked", false);
        }
    }
}
