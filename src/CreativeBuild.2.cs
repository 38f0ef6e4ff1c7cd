/*
 * Lets the ordinary hammer place any prefab. GetProxy clones the prefab into an inactive,
 * persistent container and strips the clone's Piece of costs, station and biome lock, while
 * ProxyToReal maps each proxy back to its source. Start puts that single proxy in a private
 * PieceTable, equips the hammer, switches the player to the table and builds the ghost.
 * CurrentPiece, CurrentPieceList and FillAvailable keep the palette down to that one piece
 * whenever the table is queried or rebuilt. Placements pass through SpawnRaw or the
 * BeginCapture/EndCapture bracket, which mark plants as valid in any biome and record them in
 * History.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Build mode for any game object.
    ///
    /// Every prefab gets a cached proxy <see cref="Piece"/> without resources, placed inside a
    /// dedicated <see cref="PieceTable"/>, so the hammer can place it with the ordinary ghost.
    /// </summary>
    internal static class CreativeBuild
    {
        /// <summary>
        /// The single-entry list returned for the private table; it is reused and refilled by
        /// Start.
        /// </summary>
        private static readonly List<Piece> CurrentList = new List<Piece>(1);
        /// <summary>
        /// Keyed by prefab name, so two prefabs sharing a name share one proxy.
        /// </summary>
        private static readonly Dictionary<string, Piece> Proxies = new Dictionary<string, Piece>();
        private static readonly Dictionary<Piece, GameObject> ProxyToReal = new Dictionary<Piece, GameObject>();

        /// <summary>
        /// These accessors reach private Player and PieceTable fields by name.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, PieceTable> BuildPieces =
            AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");

        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> AvailableByCategory =
            AccessTools.FieldRefAccess<PieceTable, List<List<Piece>>>("m_availablePiecesByCategory");

        private static GameObject _container;
        private static PieceTable _table;
        private static Piece _currentPiece;

        internal static bool Start(Player player, GameObject prefab, string displayName, Sprite icon)
        {
            if (player == null || prefab == null)
            {
                return false;
            }

            Piece proxy = GetProxy(prefab, displayName, icon);
            if (proxy == null)
            {
                return false;
            }

            ItemDrop.ItemData hammer = CreativeHammer.FindInInventory(player);
            if (hammer == null)
            {
                player.Message(MessageHud.MessageType.Center, Lang.Get("need_hammer"));
                return false;
            }

            PieceTable table = GetTable();
            // The table only ever holds the latest proxy; the previous one is dropped.
            table.m_pieces.Clear();
            table.m_pieces.Add(proxy.gameObject);
            _currentPiece = proxy;

            CurrentList.Clear();
            CurrentList.Add(proxy);

            // The hammer is put in hand before the place mode switch and the piece selection.
            if (!hammer.m_equipped)
            {
                player.EquipItem(hammer);
            }

            SetPlaceMode(player, table);
            player.SetSelectedPiece(proxy);

            // SetupPlacementGhost is invoked through Traverse to build the ghost at once. A
            // missing ghost afterwards is only logged, and Start still returns true.
            Traverse.Create(player).Method("SetupPlacementGhost").GetValue();

            if (PlacementGhost.Invoke(player) == null)
            {
                CreativeMenuPlugin.Log.LogWarning("Aperçu non créé pour " + prefab.name);
            }

            player.Message(MessageHud.MessageType.TopLeft, displayName);
            return true;
        }

        internal static bool IsActive(Player player)
        {
            if (player == null || _table == null)
            {
                return false;
            }

            // Active exactly when the player's current build table is the private table.
            return BuildPieces.Invoke(player) == _table;
        }

        internal static void RevertIfActive(Player player)
        {
            if (IsActive(player))
            {
                // Restores the table of the right-hand item, or no table when nothing is held
                // there.
                ItemDrop.ItemData item = CreativeHammer.GetRightItem(player);
                PieceTable table = item != null ? item.m_shared.m_buildPieces : null;
                SetPlaceMode(player, table);
            }
        }

        /// <summary>The piece offered by our own table, or null for any other table.</summary>
        internal static Piece CurrentPiece(PieceTable table)
        {
            return table != null && table == _table ? _currentPiece : null;
        }

        internal static List<Piece> CurrentPieceList(PieceTable table)
        {
            return CurrentPiece(table) != null ? CurrentList : null;
        }

        internal static bool TryGetRealPrefab(Piece piece, out GameObject real)
        {
            real = null;
            // Returns false for unknown pieces and for a recorded prefab that Unity reports as
            // destroyed.
            return piece != null && ProxyToReal.TryGetValue(piece, out real) && real != null;
        }

        /// <summary>Whatever the game rebuilds, the palette stays down to a single entry.</summary>
        internal static void FillAvailable(PieceTable table)
        {
            Piece current = CurrentPiece(table);
            if (current == null)
            {
                return;
            }

            // Both the flat list and every category list end up holding just the current piece.
            if (table.m_availablePieces != null)
            {
                table.m_availablePieces.Clear();
                table.m_availablePieces.Add(current);
            }

            List<List<Piece>> byCategory = AvailableByCategory.Invoke(table);
            if (byCategory != null)
            {
                foreach (List<Piece> list in byCategory)
                {
                    list.Clear();
                    list.Add(current);
                }
            }
        }

        /// <summary>Spawns the real prefab directly through the decor helper and records it.</summary>
        internal static GameObject SpawnRaw(GameObject real, Vector3 pos, Quaternion rot)
        {
            GameObject result = CreativeDecor.Spawn(real, pos, rot);
            MarkAnyBiome(result);
            // History receives the source prefab's name, not the proxy's.
            History.RecordPlaced(result, real.name, pos, rot);
            return result;
        }

        /// <summary>Brackets a proxy placement so the <see cref="Piece"/> awake patch
        /// can flag the instance it produces.</summary>
        internal static void BeginCapture()
        {
            // Capturing stays on until EndCapture, and only the first Piece that wakes during that
            // window is kept.
            _capturing = true;
            _captured = null;
        }

        internal static void OnPieceAwake(Piece piece)
        {
            if (_capturing && _captured == null && piece != null)
            {
                _captured = piece.gameObject;
            }
        }

        /// <summary>
        /// Meant to follow BeginCapture; when no Piece woke in between, nothing is marked or
        /// recorded.
        /// </summary>
        internal static void EndCapture(string prefabName, Vector3 pos, Quaternion rot)
        {
            _capturing = false;
            if (_captured != null)
            {
                MarkAnyBiome(_captured);
                History.RecordPlaced(_captured, prefabName, pos, rot);
            }

            _captured = null;
        }

        private const string AnyBiomeKey = "CreativeMenu_anyBiome";

        private static bool _capturing;
        private static GameObject _captured;

        /// <summary>Every biome flag combined, computed once.</summary>
        private static Heightmap.Biome _allBiomes;

        private static Heightmap.Biome AllBiomes
        {
            get
            {
                // Computed on first use by OR-ing every enum value; None here stands for "not yet
                // computed".
                if (_allBiomes == Heightmap.Biome.None)
                {
                    foreach (Heightmap.Biome value in Enum.GetValues(typeof(Heightmap.Biome)))
                    {
                        _allBiomes |= value;
                    }
                }

                return _allBiomes;
            }
        }

        /// <summary>
        /// Plants check their biome before growing. A placed plant is made to accept every
        /// biome, and the flag is stored in its ZDO so it is restored when the plant loads again.
        /// </summary>
        internal static void MarkAnyBiome(GameObject go)
        {
            Plant plant = go != null ? go.GetComponent<Plant>() : null;
            if (plant == null)
            {
                return;
            }

            ZNetView view = go.GetComponent<ZNetView>();
            // The ZDO flag is written only when the network view is valid, but the biome field is
            // set on the object either way.
            if (view != null && view.IsValid())
            {
                view.GetZDO().Set(AnyBiomeKey, true);
            }

            plant.m_biome = AllBiomes;
        }

        /// <summary>
        /// Reading the flag back from the ZDO when a plant wakes restores the any-biome rule after
        /// the plant reloads.
        /// </summary>
        internal static void OnPlantAwake(Plant plant)
        {
            ZNetView view = plant.GetComponent<ZNetView>();
            if (view != null && view.IsValid() && view.GetZDO().GetBool(AnyBiomeKey))
            {
                plant.m_biome = AllBiomes;
            }
        }

        private static void SetPlaceMode(Player player, PieceTable table)
        {
            Traverse.Create(player).Method("SetPlaceMode", new Type[] { typeof(PieceTable) }, new object[] { table }).GetValue();
        }

        private static PieceTable GetTable()
        {
            if (_table == null)
            {
                GameObject go = new GameObject("CreativeMenu_PieceTable");
                // Kept across scene loads, like the proxy container.
                UnityEngine.Object.DontDestroyOnLoad(go);

                _table = go.AddComponent<PieceTable>();
                _table.m_canRemovePieces = true;
                // One Misc category labelled with the menu title, with removal by hammer allowed.
                _table.m_categories = new List<Piece.PieceCategory> { Piece.PieceCategory.Misc };
                _table.m_categoryLabels = new List<string> { Lang.Get("menu_title") };
            }

            return _table;
        }

        /// <summary>One cached proxy per prefab, kept inside an inactive container that
        /// survives scene loads.</summary>
        private static Piece GetProxy(GameObject prefab, string displayName, Sprite icon)
        {
            // A cached proxy that Unity reports as destroyed is rebuilt.
            if (Proxies.TryGetValue(prefab.name, out Piece cached) && cached != null)
            {
                return cached;
            }

            if (_container == null)
            {
                _container = new GameObject("CreativeMenu_Proxies");
                // The container is inactive, so clones parented to it stay inactive and do not
                // wake while cached.
                _container.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_container);
            }

            GameObject clone;
            try
            {
                // A failed clone is logged and yields null, which makes Start return false.
                clone = UnityEngine.Object.Instantiate(prefab, _container.transform, false);
            }
            catch (Exception exception)
            {
                CreativeMenuPlugin.Log.LogError("Copie impossible de " + prefab.name + " : " + exception.Message);
                return null;
            }

            // The clone's name is reset to the source prefab's name, the key used by Proxies.
            clone.name = prefab.name;

            // An existing Piece keeps its own name, icon and category. Only a prefab without one
            // gets the display name and icon passed in.
            Piece proxy = clone.GetComponent<Piece>();
            if (proxy == null)
            {
                proxy = clone.AddComponent<Piece>();
                proxy.m_name = displayName;
                proxy.m_description = string.Empty;
                proxy.m_icon = icon;
                proxy.m_category = Piece.PieceCategory.Misc;
            }

            // Every new proxy is emptied of costs and station, so it is free to build.
            proxy.m_resources = new Piece.Requirement[0];
            proxy.m_craftingStation = null;
            proxy.m_enabled = true;
            // Biome restrictions are a separate per-prefab property: clear it so a proxy can never
            // inherit a biome lock from the object it copies.
            proxy.m_onlyInBiome = Heightmap.Biome.None;

            Proxies[prefab.name] = proxy;
            ProxyToReal[proxy] = prefab;
            return proxy;
        }
    }
}
