/*
 * Turns a catalog prefab into a free proxy clone that ignores the usual placement rules. The proxy
 * becomes the only entry of a private PieceTable, and that table is handed to the player's hammer,
 * so the vanilla build loop previews and places it. Harmony hooks call back in: FillAvailable
 * keeps the proxy as the only offered piece, AfterUpdatePlacementGhost turns most refusals into
 * Valid, and TryGetRealPrefab maps the proxy back to its real prefab. Placed objects go through
 * SpawnRaw, or through BeginCapture, OnPieceAwake and EndCapture in that order; both paths end in
 * FinishPlaced and History. Plants keep their any-biome growth through a ZDO flag that is read
 * back on awake and before each health update.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimCreativeMenu
{
    // Constructor mode: turn a creative-menu pick into a live PieceTable entry and let the
    // game's own hammer build it - ghost, snapping, repair, category UI and build sounds all
    // come from the vanilla Player code; this class only swaps what prefab is about to spawn.
    internal static class CreativeBuild
    {
        /// <summary>
        /// Inactive parent kept across scene loads that holds every proxy clone, so the clones'
        /// scripts never wake while they are stored.
        /// </summary>
        private static GameObject _container;
        /// <summary>
        /// The single creative table, created lazily by GetTable; IsActive compares the player's
        /// current build table to it by reference.
        /// </summary>
        private static PieceTable _table;
        /// <summary>
        /// The proxy currently offered. CurrentPiece returns it only when asked about _table.
        /// </summary>
        private static Piece _currentPiece;
        /// <summary>
        /// While set, the first Piece that wakes is stored in _captured; EndCapture clears both.
        /// </summary>
        private static bool _capturing;
        private static GameObject _captured;
        /// <summary>
        /// Paired with _loggedStatus so that LogRefusal prints once for each change of piece or
        /// status, not once per frame.
        /// </summary>
        private static Piece _loggedPiece;

        /// <summary>
        /// Prefix of the table, the container and every clone, so a prefab named X gets a clone
        /// named ProxyPrefix + X.
        /// </summary>
        internal const string ProxyPrefix = "CreativeMenu_";

        // ---------------------------------------------------------------------- activating

        internal static bool Start(Player player, GameObject prefab, string displayName, Sprite icon)
        {
            // A false return leaves the player's current table and selection untouched.
            if (player == null || prefab == null) { return false; }

            // Reuses the cached clone when it still maps to this same prefab object.
            Piece proxy = GetProxy(prefab, displayName, icon);
            if (proxy == null) { return false; }

            // Checked before the table is touched, so a missing hammer leaves the previous
            // creative entry as it was.
            ItemDrop.ItemData hammer = CreativeHammer.FindInInventory(player);
            if (hammer == null)
            {
                player.Message(MessageHud.MessageType.Center, Lang.Get("need_hammer"));
                return false;
            }

            // The table is emptied and refilled, so the previous proxy is no longer offered.
            PieceTable table = GetTable();
            table.m_pieces.Clear();
            table.m_pieces.Add(proxy.gameObject);

            _currentPiece = proxy;
            // CurrentList mirrors the table's single entry; CurrentPieceList hands it to the
            // piece-list hooks.
            CurrentList.Clear();
            CurrentList.Add(proxy);

            // Equip the hammer if needed, switch it to the creative table and select the proxy.
            // Rebuild the ghost after it so the first preview has the right mesh even if the
            // ghost was already being shown from the previous entry.
            if (!hammer.m_equipped) { player.EquipItem(hammer); }
            // Calls vanilla SetPlaceMode with the creative table through the delegate declared at
            // the end of the class.
            SetPlaceMode(player, table);
            player.SetSelectedPiece(proxy);
            SetupGhost(player);

            // Read back after SetupGhost; null means vanilla did not create a preview for this
            // proxy.
            GameObject ghost = PlacementGhost(player);
            if (ghost == null)
            {
                CreativeMenuPlugin.Log.LogWarning("Aperçu non créé pour " + prefab.name);
            }
            else if (CreativeMenuPlugin.FullLogs && Diagnosed.Add("G:" + prefab.name))
            {
                // Dump only while the ghost actually exists.
                Dump("Aperçu " + prefab.name, ghost.transform);
            }

            player.Message(MessageHud.MessageType.TopLeft, displayName);
            return true;
        }

        // ------------------------------------------------------------------ placement validity

        internal static void AfterUpdatePlacementGhost(Player player)
        {
            // Only the local player's ghost is handled.
            if (player != Player.m_localPlayer || !IsActive(player)) { return; }
            // Statuses that are already Valid, and hidden or missing ghosts, are left as vanilla
            // set them.
            GameObject ghost = PlacementGhost(player);
            if (ghost != null && ghost.activeSelf && StatusRef(player) != Player.PlacementStatus.Valid)
            {
                // Let the game finish its normal evaluation, then allow the spot if it is
                // outside no-build locations and the player has access to it.
                Vector3 at = ghost.transform.position;
                // Only these two refusals survive. Any other non-Valid status, such as one set by
                // a piece rule, becomes Valid when the ghost stands outside a no-build location
                // and the player has access there.
                if (!Location.IsInsideNoBuildLocation(at) && PrivateArea.CheckAccess(at, 0f, false, false))
                {
                    // The status field and the ghost's valid look are both set, so the preview
                    // colour matches the status that placement reads.
                    StatusRef(player) = Player.PlacementStatus.Valid;
                    SetGhostValid(player, true);
                }
            }
            // Optional field trace - keep last, so it reports the final status.
            LogRefusal(player);
        }

        /// <summary>
        /// Repeats the same three conditions and returns the ghost so the caller can read its
        /// position.
        /// </summary>
        internal static bool IsPlacementValid(Player player, out GameObject ghost)
        {
            ghost = PlacementGhost(player);
            return ghost != null && ghost.activeSelf && StatusRef(player) == Player.PlacementStatus.Valid;
        }

        private static void LogRefusal(Player player)
        {
            if (!CreativeMenuPlugin.FullLogs) { return; }
            // The status is read after AfterUpdatePlacementGhost may have changed it, so
            // overridden refusals are not logged.
            Player.PlacementStatus status = StatusRef(player);
            if (status == Player.PlacementStatus.Valid || _currentPiece == null) { return; }
            // Going back to Valid does not reset the pair, so the same refusal of the same piece
            // after a valid stretch is not logged again. Because _loggedStatus starts as Valid,
            // which is never logged, the first refusal always prints.
            if (status == _loggedStatus && _currentPiece == _loggedPiece) { return; }

            _loggedStatus = status;
            _loggedPiece = _currentPiece;
            CreativeMenuPlugin.Log.LogInfo("Pose refusée : " + _currentPiece.name
                + ", raison du jeu = " + status + ", biome du joueur = "
                + player.GetCurrentBiome());
        }

        internal static bool IsActive(Player player)
        {
            // Before the first Start there is no table, so no player counts as creative.
            if (player == null || _table == null) { return false; }
            return BuildPieces(player) == _table;
        }

        // Restore the equipped hammer's real menu.
        internal static void RevertIfActive(Player player)
        {
            if (!IsActive(player)) { return; }
            // The item in the right hand supplies the table to return to; with no such item, place
            // mode is set with a null table.
            ItemDrop.ItemData hammer = CreativeHammer.GetRightItem(player);
            SetPlaceMode(player, hammer != null ? hammer.m_shared.m_buildPieces : null);
        }

        // -------------------------------------------------------------------- Harmony entries

        internal static Piece CurrentPiece(PieceTable table)
        {
            // Null for every other table, so the hooks that call this leave the vanilla tables
            // alone.
            return table != null && table == _table ? _currentPiece : null;
        }

        internal static List<Piece> CurrentPieceList(PieceTable table)
        {
            return CurrentPiece(table) != null ? CurrentList : null;
        }

        internal static bool IsProxy(Piece piece)
        {
            // Only clones built by GetProxy are keys of ProxyToReal.
            return piece != null && ProxyToReal.ContainsKey(piece);
        }

        internal static bool TryGetRealPrefab(Piece piece, out GameObject real)
        {
            real = null;
            // Also false when the mapped prefab has since been destroyed, because Unity's null
            // check is true for destroyed objects.
            return piece != null && ProxyToReal.TryGetValue(piece, out real) && real != null;
        }

        // The game re-fills the available piece lists when the piece UI refreshes. Keep the
        // proxy in them so the creative table always offers it.
        internal static void FillAvailable(PieceTable table)
        {
            Piece current = CurrentPiece(table);
            if (current == null) { return; }

            // The flat list and every per-category list each end up holding only the proxy, so
            // whichever category the UI shows, it offers that one piece.
            if (table.m_availablePieces != null)
            {
                table.m_availablePieces.Clear();
                table.m_availablePieces.Add(current);
            }
            List<List<Piece>> byCategory = AvailableByCategory(table);
            if (byCategory == null) { return; }
            foreach (List<Piece> list in byCategory)
            {
                list.Clear();
                list.Add(current);
            }
        }

        // ------------------------------------------------------------------------- spawning

        // Spawn a known prefab through CreativeDecor.
        internal static GameObject SpawnRaw(GameObject real, Vector3 pos, Quaternion rot)
        {
            GameObject placed = CreativeDecor.Spawn(real, pos, rot);
            // Finishing comes first, so the diagnostics and the history see the object in its
            // final state.
            FinishPlaced(placed);
            // Keys starting with S: are separate from the preview's G: keys, so each prefab gets
            // one preview dump and one placement dump per session.
            if (CreativeMenuPlugin.FullLogs && CreativeMenuPlugin.Instance != null && Diagnosed.Add("S:" + real.name))
            {
                // A static class cannot run a coroutine, so the plugin instance runs it.
                CreativeMenuPlugin.Instance.StartCoroutine(DumpLater(placed, real.name));
            }
            History.RecordPlaced(placed, real.name, pos, rot);
            return placed;
        }

        /// <summary>
        /// Clearing _captured here stops an object left over from an earlier capture from being
        /// recorded again.
        /// </summary>
        internal static void BeginCapture() { _capturing = true; _captured = null; }

        internal static void OnPieceAwake(Piece piece)
        {
            // Only the first Piece that wakes during the capture is kept; later ones, and any
            // Awake outside a capture, are ignored.
            if (_capturing && _captured == null && piece != null) { _captured = piece.gameObject; }
        }

        internal static void EndCapture(string prefabName, Vector3 pos, Quaternion rot)
        {
            _capturing = false;
            // Nothing is finished or recorded when no Piece woke during the capture.
            if (_captured != null) { FinishPlaced(_captured); History.RecordPlaced(_captured, prefabName, pos, rot); }
            _captured = null;
        }

        internal static void FinishPlaced(GameObject go)
        {
            // The steps run in this order: pickables are woken, the plant is flagged, then
            // ModCompat runs last on the finished object.
            if (go == null) { return; }
            WakePickables(go);
            MarkAnyBiome(go);
            ModCompat.AfterCreativePlacement(go);
        }

        // A prefab whose pickable was taken hides itself when built; a creative piece must
        // stay usable.
        private static void WakePickables(GameObject go)
        {
            // Inactive children are included, so a pickable under a hidden child is reset too.
            foreach (Pickable pickable in go.GetComponentsInChildren<Pickable>(true))
            {
                if (!pickable.m_defaultEnabled) { pickable.SetEnabled(true); }
                if (pickable.GetPicked()) { pickable.SetPicked(false); }
            }
        }

        // ------------------------------------------------------------------- placement rules

        // The ghost needs a convex collider on a layer the placement ray hits. Dressing props
        // may ship without one (or on the wrong layer). These corrections apply to the
        // disposable clone only, never to the real prefab.
        private static void FixGhostColliders(GameObject clone)
        {
            // Use vanilla's mask itself: ghosts must hit the same pieces and ground that the
            // player ray finds.
            int mask = Player.m_localPlayer != null ? PlaceRayMask(Player.m_localPlayer) : 0;
            // The layer named piece is used unless it is unknown or outside the ray mask. In that
            // case the lowest layer in the mask is used: a mask with only bits 0 and 9 set picks
            // layer 0.
            int pieceLayer = LayerMask.NameToLayer("piece");
            if (mask != 0 && (pieceLayer < 0 || ((mask & (1 << pieceLayer)) == 0)))
            {
                for (int layer = 0; layer < 32; layer++)
                {
                    if ((mask & (1 << layer)) != 0) { pieceLayer = layer; break; }
                }
            }
            // Happens only when the piece layer is unknown and there is no local player, which
            // leaves the mask at zero; nothing is changed then.
            if (pieceLayer < 0) { return; }

            // Pass 1: move colliders onto a hit layer and look for a usable convex one -
            // nonconvex mesh colliders don't count.
            bool hasConvex = false;
            foreach (Collider col in clone.GetComponentsInChildren<Collider>(true))
            {
                // Without a mask, colliders keep their layers and are only inspected.
                if (mask != 0 && (mask & (1 << col.gameObject.layer)) == 0)
                {
                    col.gameObject.layer = pieceLayer;
                }
                MeshCollider mesh = col as MeshCollider;
                // Disabled colliders and triggers do not count; a mesh collider counts only when
                // convex.
                if (col.enabled && !col.isTrigger && (mesh == null || mesh.convex)) { hasConvex = true; }
            }
            if (hasConvex) { return; }

            // Pass 2 (only when there is no convex collider at all): add a box around the
            // meshes.
            bool haveBounds = false;
            // The bounds are collected in the clone root's local space, because the box is added
            // to the root.
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (MeshFilter mf in clone.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null) { continue; }
                Bounds meshBounds = mf.sharedMesh.bounds;
                // The three low bits of i pick the sign on x, y and z, so i = 5 gives the corner
                // (+x, -y, +z) and the eight values cover every corner.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = meshBounds.center + Vector3.Scale(meshBounds.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    // Mesh space to world to root space, so the offset, rotation and scale of each
                    // child are taken into account.
                    Vector3 local = clone.transform.InverseTransformPoint(mf.transform.TransformPoint(corner));
                    // The first corner seeds the bounds; encapsulating into the zero-size box at
                    // the origin would wrongly stretch it to the origin.
                    if (!haveBounds) { bounds = new Bounds(local, Vector3.zero); haveBounds = true; }
                    else { bounds.Encapsulate(local); }
                }
            }
            if (!haveBounds)
            {
                // Used only when no mesh exists: a half-metre cube whose centre at 0.25 puts its
                // base at y = 0.
                bounds = new Bounds(new Vector3(0f, 0.25f, 0f), new Vector3(0.5f, 0.5f, 0.5f));
            }
            // Centered on the mesh bounds, with a minimal size.
            BoxCollider box = clone.AddComponent<BoxCollider>();
            box.center = bounds.center;
            // Each axis is at least 0.05, so a flat quad whose y size is 0 still gets a thin box.
            box.size = Vector3.Max(bounds.size, new Vector3(0.05f, 0.05f, 0.05f));
            clone.layer = pieceLayer;
        }

        private static IEnumerator DumpLater(GameObject go, string name)
        {
            // One dump right after spawning and one 1.5 s later; if the object is destroyed in
            // between, the second dump is replaced by a warning.
            if (go != null) { Dump("Posé " + name + " (immédiat)", go.transform); }
            yield return new WaitForSeconds(1.5f);
            if (go == null) { CreativeMenuPlugin.Log.LogWarning("[Diag] Posé " + name + " : objet détruit après la pose !"); yield break; }
            Dump("Posé " + name + " (1,5 s après)", go.transform);
        }

        private static void Dump(string title, Transform root)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[Diag] ").Append(title).Append(" : pos=").Append(root.position)
              .Append(" actif=").Append(root.gameObject.activeInHierarchy);
            Camera cam = Camera.main;
            // Camera distance is added only when a main camera exists.
            if (cam != null) { sb.Append(" distance caméra=").Append(Vector3.Distance(cam.transform.position, root.position).ToString("0.0")); }
            DumpNode(sb, root, 1);
            CreativeMenuPlugin.Log.LogInfo(sb.ToString());
        }

        private static void DumpNode(System.Text.StringBuilder sb, Transform t, int depth)
        {
            // Root is depth 1, so the dump goes down five levels of descendants and stops below
            // that.
            if (depth > 6) { return; }
            sb.Append('\n').Append(' ', depth * 2).Append(t.name)
              .Append(t.gameObject.activeSelf ? "" : " [INACTIF]")
              .Append(" layer=").Append(LayerMask.LayerToName(t.gameObject.layer))
              .Append(" lpos=").Append(t.localPosition).Append(" scale=").Append(t.lossyScale).Append(" {");
            foreach (Component c in t.GetComponents<Component>())
            {
                // Null entries are missing scripts and are skipped, like the Transform, which the
                // position fields already describe.
                if (c == null || c is Transform) { continue; }
                sb.Append(' ').Append(c.GetType().Name);
                Renderer r = c as Renderer;
                if (r != null)
                {
                    sb.Append(r.enabled ? "" : "(OFF)")
                      .Append("(mesh=").Append(HasMesh(r))
                      .Append(" bounds=").Append(r.bounds.size)
                      .Append(" mat=").Append(r.sharedMaterial != null ? (r.sharedMaterial.name + "/" + (r.sharedMaterial.shader != null ? r.sharedMaterial.shader.name : "?")) : "null")
                      .Append(')');
                }
                LODGroup lod = c as LODGroup;
                if (lod != null)
                {
                    sb.Append("(");
                    // Each LOD level prints its transition height and its renderer count.
                    foreach (LOD lvl in lod.GetLODs()) { sb.Append(lvl.screenRelativeTransitionHeight.ToString("0.###")).Append('/').Append(lvl.renderers != null ? lvl.renderers.Length : 0).Append(' '); }
                    sb.Append(lod.enabled ? "" : "OFF").Append(")");
                }
                Pickable p = c as Pickable;
                if (p != null) { sb.Append("(hide=").Append(p.m_hideWhenPicked != null ? (p.m_hideWhenPicked.name + (p.m_hideWhenPicked.activeSelf ? ":on" : ":OFF")) : "-").Append(" defPicked=").Append(p.m_defaultPicked).Append(" defEnabled=").Append(p.m_defaultEnabled).Append(" picked=").Append(p.GetPicked()).Append(" respawn=").Append(p.m_respawnTimeMinutes).Append(')'); }
                Behaviour b = c as Behaviour;
                if (b != null && !b.enabled && r == null) { sb.Append("(OFF)"); }
            }
            sb.Append(" }");
            // Children are dumped depth-first right after their parent's line, so indentation
            // shows the tree.
            for (int i = 0; i < t.childCount; i++) { DumpNode(sb, t.GetChild(i), depth + 1); }
        }

        // Renderers whose whole chain down to `root` is active (Renderer.enabled doesn't
        // reflect a deactivated parent chain).
        // treatAsActive lets the caller ignore a specific GameObject being off (e.g. an
        // inert hide-when-picked child), since that child is part of the pickable's own
        // cycle, not part of the prop's visual.
        internal static int VisibleRenderers(Transform root, GameObject treatAsActive = null)
        {
            int count = 0;
            // Fills the shared buffer with every renderer, inactive ones included; the buffer is
            // cleared before returning so it holds no references.
            root.GetComponentsInChildren(true, RendererBuffer);
            foreach (Renderer r in RendererBuffer)
            {
                // Disabled, particle and meshless renderers never count.
                if (r == null || !r.enabled || r is ParticleSystemRenderer || !HasMesh(r)) { continue; }
                bool chainOK = true;
                // Walks from the renderer up to, but not including, root, so root's own active
                // flag is ignored. A renderer under an inactive treatAsActive child still counts.
                for (Transform t = r.transform; t != null && t != root; t = t.parent)
                {
                    if (!t.gameObject.activeSelf && t.gameObject != treatAsActive) { chainOK = false; break; }
                }
                if (chainOK) { count++; }
            }
            RendererBuffer.Clear();
            return count;
        }

        // MeshRenderers need a shared mesh; SkinnedMeshRenderer carry their mesh inside the
        // renderer itself (no MeshFilter) and must count as usable content.
        private static bool HasMesh(Renderer r)
        {
            MeshRenderer mr = r as MeshRenderer;
            if (mr != null)
            {
                MeshFilter mf = mr.GetComponent<MeshFilter>();
                return mf != null && mf.sharedMesh != null;
            }
            SkinnedMeshRenderer smr = r as SkinnedMeshRenderer;
            // Renderers that are neither mesh nor skinned mesh renderers return true and count as
            // having content.
            return smr == null || smr.sharedMesh != null;
        }

        // Last resort for props whose whole visual is deactivated by default: force the
        // renderers and their chain back on so the preview is never blank.
        private static void ShowAllRenderers(Transform root)
        {
            root.GetComponentsInChildren(true, RendererBuffer);
            foreach (Renderer r in RendererBuffer)
            {
                // Same filter as VisibleRenderers except disabled renderers, which this turns back
                // on.
                if (r == null || r is ParticleSystemRenderer || !HasMesh(r)) { continue; }
                r.enabled = true;
                for (Transform t = r.transform; t != null && t != root; t = t.parent)
                {
                    // Every inactive ancestor below root is reactivated; root itself and unrelated
                    // siblings keep their state.
                    if (!t.gameObject.activeSelf) { t.gameObject.SetActive(true); }
                }
            }
            RendererBuffer.Clear();
        }

        // Bundle-wide log section: one line listing every prop whose preview has no visible
        // model before any forcing.
        internal static void AuditPreviews(List<CatalogEntry> entries)
        {
            List<string> blank = new List<string>();
            foreach (CatalogEntry e in entries)
            {
                // Only Piece entries are checked, and the real prefab is inspected, so the audit
                // reports the state before GetProxy forces anything.
                if (e.Kind != EntryKind.Piece || e.Prefab == null) { continue; }
                Pickable pickable = e.Prefab.GetComponentInChildren<Pickable>(true);
                // The first pickable's hide-when-picked child is treated as active, so a prop
                // whose only mesh lives there is not listed.
                GameObject hidden = pickable != null ? pickable.m_hideWhenPicked : null;
                if (VisibleRenderers(e.Prefab.transform, hidden) == 0) { blank.Add(e.PrefabName); }
            }
            if (blank.Count == 0)
            {
                CreativeMenuPlugin.Log.LogInfo("Vérification des aperçus : tous les objets ont un modèle visible.");
                return;
            }
            CreativeMenuPlugin.Log.LogWarning("Vérification des aperçus : " + blank.Count
                + " objet(s) sans modèle visible par défaut (affichage forcé) : " + string.Join(", ", blank.ToArray()));
        }

        // Union of every biome flag.
        private static Heightmap.Biome _allBiomes;
        private static Heightmap.Biome AllBiomes
        {
            get
            {
                // Zero marks it as not yet built; the union is built on first read and reused
                // after that.
                if (_allBiomes == 0)
                {
                    foreach (Heightmap.Biome b in System.Enum.GetValues(typeof(Heightmap.Biome)))
                    {
                        _allBiomes |= b;
                    }
                }
                return _allBiomes;
            }
        }

        // Anywhere-growing: mark the ZDO so the flag is remembered for the placed plant,
        // then apply it to growth.
        private static void MarkAnyBiome(GameObject go)
        {
            // Only a Plant on the root object is considered; plants on children are ignored.
            Plant plant = go != null ? go.GetComponent<Plant>() : null;
            if (plant == null) { return; }
            ZNetView nview = PlantView(plant);
            // The flag is written only with a valid network view, but GrowAnywhere is applied to
            // this instance either way.
            if (nview != null && nview.IsValid()) { nview.GetZDO().Set(AnyBiomeKey, true); }
            GrowAnywhere(plant);
        }

        /// <summary>
        /// The key is hashed once with the game's stable hash, so every later read uses the same
        /// key as the write.
        /// </summary>
        private static readonly int AnyBiomeKey = StringExtensionMethods.GetStableHashCode("CreativeMenu_anyBiome");

        private static bool IsAnywherePlant(Plant plant)
        {
            ZNetView nview = PlantView(plant);
            // False when the plant has no valid network view, which leaves vanilla growth rules in
            // place.
            return nview != null && nview.IsValid() && nview.GetZDO().GetBool(AnyBiomeKey, false);
        }

        internal static void BeforeUpdateHealth(Plant plant)
        {
            // Each loaded instance starts from the prefab's settings, so the ZDO flag is turned
            // back into settings here and in OnPlantAwake.
            if (IsAnywherePlant(plant)) { GrowAnywhere(plant); }
        }

        private static void GrowAnywhere(Plant plant)
        {
            // Every biome flag at once, plus no cultivated-ground need and both heat and cold
            // tolerated.
            plant.m_biome = AllBiomes;
            plant.m_needCultivatedGround = false;
            plant.m_tolerateHeat = true;
            plant.m_tolerateCold = true;
        }

        internal static void OnPlantAwake(Plant plant)
        {
            if (IsAnywherePlant(plant)) { GrowAnywhere(plant); }
        }

        // ------------------------------------------------------------------------ internals

        private static PieceTable GetTable()
        {
            if (_table == null)
            {
                GameObject go = new GameObject(ProxyPrefix + "PieceTable");
                // Kept across scene loads along with the proxies it lists.
                Object.DontDestroyOnLoad(go);
                _table = go.AddComponent<PieceTable>();
                // Lets the remove action work while the creative table is selected.
                _table.m_canRemovePieces = true;
                // One category only.
                _table.m_categories = new List<Piece.PieceCategory> { Piece.PieceCategory.Misc };
                _table.m_categoryLabels = new List<string> { Lang.Get("menu_title") };
            }
            return _table;
        }

        private static Piece GetProxy(GameObject prefab, string displayName, Sprite icon)
        {
            Piece proxy;
            // The cache is keyed by prefab name. A cached proxy is reused only if it maps to this
            // exact prefab object; otherwise, as with another prefab of the same name, the old
            // clone is destroyed and rebuilt.
            if (Proxies.TryGetValue(prefab.name, out proxy) && proxy != null)
            {
                GameObject real;
                if (ProxyToReal.TryGetValue(proxy, out real) && real == prefab) { return proxy; }
                ProxyToReal.Remove(proxy);
                Object.Destroy(proxy.gameObject);
            }

            if (_container == null)
            {
                _container = new GameObject(ProxyPrefix + "Proxies");
                // Deactivated before the first Instantiate, so clones created under it never run
                // Awake.
                _container.SetActive(false);
                Object.DontDestroyOnLoad(_container);
            }

            GameObject clone;
            // A failed copy is logged and returns null, and Start then returns false.
            try { clone = Object.Instantiate(prefab, _container.transform, false); }
            catch (System.Exception e)
            {
                CreativeMenuPlugin.Log.LogError("Copie impossible de " + prefab.name + " : " + e.Message);
                return null;
            }
            clone.name = ProxyPrefix + prefab.name;

            // A prefab that already has a Piece keeps its own name, description and icon;
            // displayName and icon are used only for the added one.
            proxy = clone.GetComponent<Piece>();
            if (proxy == null)
            {
                // Props without a Piece get a minimal one.
                proxy = clone.AddComponent<Piece>();
                proxy.m_name = displayName;
                proxy.m_description = string.Empty;
                proxy.m_icon = icon;
                proxy.m_category = Piece.PieceCategory.Misc;
            }

            // Free, unconditional: no resources, no crafting station and every build rule off.
            // Growing plants are removed from the disposable clone only.
            proxy.m_resources = new Piece.Requirement[0];
            proxy.m_craftingStation = null;
            proxy.m_enabled = true;

            proxy.m_onlyInBiome = 0;
            proxy.m_requireDeepSnow = false;
            proxy.m_allowedInDeepSnow = true;
            proxy.m_cultivatedGroundOnly = false;
            proxy.m_vegetationGroundOnly = false;
            proxy.m_allowedInDungeons = true;
            proxy.m_onlyInTeleportArea = false;
            proxy.m_notOnWood = false;
            proxy.m_notOnTiltingSurface = false;
            proxy.m_inCeilingOnly = false;
            proxy.m_notOnFloor = false;
            proxy.m_noInWater = false;
            proxy.m_groundOnly = false;
            proxy.m_mustConnectTo = null;
            proxy.m_mustBeAboveConnected = false;
            proxy.m_blockRadius = 0f;
            // The list is cleared in place on the clone's Piece; a null list is left as it is.
            if (proxy.m_blockingPieces != null) { proxy.m_blockingPieces.Clear(); }

            // A "$groundwork" description doesn't apply to creative proxies, so it is cleared.
            if (proxy.m_description != null && proxy.m_description.StartsWith("$groundwork", System.StringComparison.OrdinalIgnoreCase))
            {
                proxy.m_description = string.Empty;
            }

            foreach (Plant plant in clone.GetComponentsInChildren<Plant>(true))
            {
                // Destroyed immediately, so the Plant is gone before the visibility checks below
                // run on this clone.
                Object.DestroyImmediate(plant);
            }
            foreach (Pickable pickable in clone.GetComponentsInChildren<Pickable>(true))
            {
                // The hide-when-picked child is switched on, so the preview shows the content of a
                // full pickable.
                if (pickable.m_hideWhenPicked != null) { pickable.m_hideWhenPicked.SetActive(true); }
            }

            FixGhostColliders(clone);

            // Never cull the last LOD level, so the preview is always there. Live pieces are
            // untouched: only this disposable clone hierarchy is edited.
            foreach (LODGroup lod in clone.GetComponentsInChildren<LODGroup>(true))
            {
                // Unity's GetLODs returns a copy, so the edited array has to be written back with
                // SetLODs.
                LOD[] levels = lod.GetLODs();
                if (levels.Length > 0)
                {
                    levels[levels.Length - 1].screenRelativeTransitionHeight = 0f;
                    lod.SetLODs(levels);
                }
            }

            // Forcing happens only when nothing is visible, so props with any visible mesh keep
            // their designed on and off parts.
            if (VisibleRenderers(clone.transform) == 0)
            {
                ShowAllRenderers(clone.transform);
                CreativeMenuPlugin.Debug("Aperçu sans modèle visible, affichage forcé : " + prefab.name);
            }
            // Both maps are updated together; a later rebuild for the same name overwrites the
            // entry and removes the old mapping.
            Proxies[prefab.name] = proxy;
            ProxyToReal[proxy] = prefab;
            return proxy;
        }

        /// <summary>
        /// A reused one-element list holding the same proxy as the table.
        /// </summary>
        private static readonly List<Piece> CurrentList = new List<Piece>(1);
        private static readonly Dictionary<string, Piece> Proxies = new Dictionary<string, Piece>();
        private static readonly Dictionary<Piece, GameObject> ProxyToReal = new Dictionary<Piece, GameObject>();
        /// <summary>
        /// Field reference used to both read and overwrite the player's private placement status.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, Player.PlacementStatus> StatusRef =
            AccessTools.FieldRefAccess<Player, Player.PlacementStatus>("m_placementStatus");
        // Vanilla's own non-public setter for the valid/invalid ghost state.
        private static readonly System.Action<Player, bool> SetGhostValid =
            AccessTools.MethodDelegate<System.Action<Player, bool>>(
                AccessTools.Method(typeof(Player), "SetPlacementGhostValid"));
        /// <summary>
        /// Valid as a start value, which LogRefusal never logs, so the first refusal always prints.
        /// </summary>
        private static Player.PlacementStatus _loggedStatus = Player.PlacementStatus.Valid;

        private static readonly AccessTools.FieldRef<Player, PieceTable> BuildPieces =
            AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");
        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
        private static readonly System.Action<Player> SetupGhost =
            AccessTools.MethodDelegate<System.Action<Player>>(AccessTools.Method(typeof(Player), "SetupPlacementGhost"));
        /// <summary>
        /// The SetPlaceMode overload taking a PieceTable, chosen by its parameter types.
        /// </summary>
        private static readonly System.Action<Player, PieceTable> SetPlaceMode =
            AccessTools.MethodDelegate<System.Action<Player, PieceTable>>(AccessTools.Method(typeof(Player), "SetPlaceMode", new System.Type[] { typeof(PieceTable) }));
        private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> AvailableByCategory =
            AccessTools.FieldRefAccess<PieceTable, List<List<Piece>>>("m_availablePiecesByCategory");
        private static readonly AccessTools.FieldRef<Player, int> PlaceRayMask =
            AccessTools.FieldRefAccess<Player, int>("m_placeRayMask");
        /// <summary>
        /// Keys made of a G: or S: prefix plus the prefab name; never cleared, so each dump runs
        /// once per session.
        /// </summary>
        private static readonly HashSet<string> Diagnosed = new HashSet<string>();
        /// <summary>
        /// Shared scratch list for VisibleRenderers and ShowAllRenderers; each call fills it and
        /// clears it again.
        /// </summary>
        private static readonly List<Renderer> RendererBuffer = new List<Renderer>(32);

        private static readonly AccessTools.FieldRef<Plant, ZNetView> PlantView =
            AccessTools.FieldRefAccess<Plant, ZNetView>("m_nview");
    }
}
