/*
 * Builds and registers a blue-tinted clone of the game's hammer as a separate item with four
 * quality levels. RegisterInObjectDB clones the stock "Hammer" prefab once through
 * GetOrCreatePrefab and caches it in _prefab, adds it to the item list, and adds a workbench
 * recipe. When enabled in the config, it also copies visual effect nodes from a configured source
 * item onto the clone. RegisterInZNetScene reuses that same cached prefab, so both registries hold
 * one instance. The remaining helpers let other code tell whether a given item, or the local
 * player's right hand, holds this hammer.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// All state is static and created lazily, so repeated registration calls reuse the one clone
    /// instead of building another.
    /// </summary>
    internal static class CreativeHammer
    {
        /// <summary>
        /// Used both as the clone's GameObject name and, hashed, as its key in the scene's
        /// named-prefab dictionary.
        /// </summary>
        internal const string PrefabName = "CreativeHammer";

        /// <summary>
        /// Written into m_maxQuality, so the item can be upgraded to quality 4.
        /// </summary>
        private const int MaxQuality = 4;

        /// <summary>
        /// Inactive, persistent parent that holds the clone outside the live world.
        /// </summary>
        private static GameObject _container;
        private static GameObject _prefab;
        /// <summary>
        /// Localized display name captured when the clone is built; null until then, which disables
        /// the name fallback in IsCreativeHammer.
        /// </summary>
        private static string _itemName;
        /// <summary>
        /// Set on the first AddEffects attempt that passes the config check, before the source
        /// lookup, so effects are copied at most once per session even if that lookup fails.
        /// </summary>
        private static bool _effectsAdded;

        /// <summary>
        /// Delegate bound to Humanoid's m_rightItem field, so GetRightItem reads it directly
        /// instead of doing a reflection lookup on every call.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightItem =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");

        /// <summary>
        /// Assigned to each tinted material's _Color in TintRenderers.
        /// </summary>
        private static readonly Color Blue = new Color(0.35f, 0.62f, 1.35f, 1f);

        /// <summary>
        /// Matches first on the drop prefab name, which GetOrCreatePrefab points at the clone
        /// itself; null items are never a match.
        /// </summary>
        internal static bool IsCreativeHammer(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return false;
            }
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == PrefabName)
            {
                return true;
            }
            // à défaut de dropPrefab, on retombe sur le nom de l'objet
            return _itemName != null && item.m_shared != null && item.m_shared.m_name == _itemName;
        }

        /// <summary>
        /// False when no local player exists yet; otherwise checks only the right-hand slot.
        /// </summary>
        internal static bool IsEquippedByLocalPlayer()
        {
            Player player = Player.m_localPlayer;
            return player != null && IsCreativeHammer(GetRightItem(player));
        }

        internal static ItemDrop.ItemData GetRightItem(Humanoid humanoid)
        {
            // Returns null for a null humanoid instead of invoking the field delegate on it.
            return humanoid != null ? RightItem(humanoid) : null;
        }

        /// <summary>
        /// Returns the first match in inventory order, or null if none; player must not be null
        /// because it is dereferenced at once.
        /// </summary>
        internal static ItemDrop.ItemData FindInInventory(Player player)
        {
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                if (IsCreativeHammer(item))
                {
                    return item;
                }
            }
            return null;
        }

        // -----------------------------------------------------------------
        // enregistrement de l'objet
        // -----------------------------------------------------------------

        internal static void RegisterInObjectDB(ObjectDB db)
        {
            try
            {
                // An empty item list means the database is not filled yet; returning early lets a
                // later call register the item.
                if (db == null || db.m_items == null || db.m_items.Count == 0)
                {
                    return; // prefabs pas prets a cet instant, retenté au Awake suivant
                }

                // Without the stock hammer there is nothing to clone, so registration quietly
                // stops.
                GameObject hammer = db.GetItemPrefab("Hammer");
                if (hammer == null)
                {
                    return;
                }

                GameObject prefab = GetOrCreatePrefab(hammer);
                if (prefab == null)
                {
                    return;
                }

                // The Contains check keeps repeated calls from adding the prefab twice, and the
                // registers are refreshed only when something was actually added.
                if (!db.m_items.Contains(prefab))
                {
                    db.m_items.Add(prefab);
                    RefreshItemHashes(db);
                }

                // Recipe and effects run on every call but each guards itself: AddRecipe against
                // an existing recipe, AddEffects through _effectsAdded.
                AddRecipe(db, prefab);
                AddEffects(db, prefab);
            }
            catch (Exception e)
            {
                // Any failure is logged instead of thrown, so a broken registration does not abort
                // the caller.
                CreativeMenuPlugin.Log.LogError("Enregistrement du Marteau Créatif (ObjectDB) : " + e);
            }
        }

        // ZNetScene.m_namedPrefabs capture le dictionnaire m_prefabs a son Awake : il faut
        // les DEUX, sinon le prefab reste invisible au Instantiate apres un chargement.
        internal static void RegisterInZNetScene(ZNetScene scene)
        {
            try
            {
                if (scene == null)
                {
                    return;
                }

                // Finds the stock hammer by name in the scene's prefab list; it is only needed if
                // ObjectDB registration has not built the clone yet.
                GameObject hammer = scene.m_prefabs.Find(delegate(GameObject p)
                {
                    return p != null && p.name == "Hammer";
                });
                // Prefers the cached clone so that ZNetScene and ObjectDB hold the very same
                // GameObject.
                GameObject prefab = _prefab != null ? _prefab
                    : (hammer != null ? GetOrCreatePrefab(hammer) : null);
                if (prefab == null)
                {
                    return;
                }

                if (!scene.m_prefabs.Contains(prefab))
                {
                    scene.m_prefabs.Add(prefab);
                }

                // The field is private and read through Traverse; if it cannot be read, only
                // m_prefabs gets the clone.
                Dictionary<int, GameObject> named = Traverse.Create(scene)
                    .Field("m_namedPrefabs").GetValue<Dictionary<int, GameObject>>();
                if (named != null)
                {
                    // Indexer assignment overwrites any existing entry under the same hash instead
                    // of throwing as Add would.
                    named[PrefabName.GetStableHashCode()] = prefab;
                }
            }
            catch (Exception e)
            {
                CreativeMenuPlugin.Log.LogError("Enregistrement du Marteau Créatif (ZNetScene) : " + e);
            }
        }

        /// <summary>
        /// Builds the clone only once and afterwards returns the cached one, ignoring the hammer
        /// passed in.
        /// </summary>
        private static GameObject GetOrCreatePrefab(GameObject hammer)
        {
            if (_prefab != null)
            {
                return _prefab;
            }

            // Because the container is inactive, the clone parented under it is inactive in the
            // hierarchy and stays out of the live world, while DontDestroyOnLoad keeps it across
            // scene loads.
            if (_container == null)
            {
                _container = new GameObject("CreativeMenu_Items");
                _container.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_container);
            }

            // worldPositionStays is false, so the clone keeps the hammer's local transform values
            // under the container.
            GameObject prefab = UnityEngine.Object.Instantiate(hammer, _container.transform, false);
            prefab.name = PrefabName;

            ItemDrop item = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
            _itemName = Lang.Get("hammer_name");
            shared.m_name = _itemName;
            shared.m_description = Lang.Get("hammer_description");
            shared.m_maxQuality = MaxQuality;
            // Each quality level adds at least 50 durability; for example, a maxDurability of 200
            // gives 200 per level, and 30 gives 50.
            shared.m_durabilityPerLevel = Mathf.Max(50f, shared.m_maxDurability);
            // Only the first icon is kept, replaced by a tinted copy; when the icon array is null
            // or empty it is left as it is.
            if (shared.m_icons != null && shared.m_icons.Length != 0)
            {
                shared.m_icons = new Sprite[]
                {
                    UiKit.TintSprite(shared.m_icons[0], new Color(0.55f, 0.85f, 1.6f), 0.8f)
                };
            }
            // Pointing the drop prefab at the clone is what makes IsCreativeHammer's name check
            // succeed for items made from it.
            item.m_itemData.m_dropPrefab = prefab;
            // Tinting runs on the clone's materials only after the clone has been made, so the
            // stock hammer's look is left untouched.
            TintRenderers(prefab);

            _prefab = prefab;
            return prefab;
        }

        // même atelier et mêmes quantités de bois et de pierre que le marteau du jeu
        private static void AddRecipe(ObjectDB db, GameObject prefab)
        {
            ItemDrop item = prefab.GetComponent<ItemDrop>();
            // Leaves the method early if a recipe for this item already exists, so repeated
            // registration adds no second recipe.
            foreach (Recipe existing in db.m_recipes)
            {
                if (existing != null && existing.m_item == item)
                {
                    return;
                }
            }

            Recipe hammerRecipe = null;
            CraftingStation workbench = null;
            // A single pass finds both the stock hammer recipe (the last one that matches wins)
            // and the first recipe using the workbench station.
            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe == null)
                {
                    continue;
                }
                if (recipe.m_item != null && recipe.m_item.name == "Hammer")
                {
                    hammerRecipe = recipe;
                }
                if (workbench == null && recipe.m_craftingStation != null
                    && recipe.m_craftingStation.m_name == "$piece_workbench")
                {
                    workbench = recipe.m_craftingStation;
                }
            }

            Recipe created = ScriptableObject.CreateInstance<Recipe>();
            created.name = "Recipe_CreativeHammer";
            created.m_item = item;
            created.m_amount = 1;
            created.m_enabled = true;
            // If no workbench recipe was found, the station stays null for both crafting and
            // repairing.
            created.m_craftingStation = workbench;
            created.m_repairStation = workbench;
            created.m_minStationLevel = 1;

            // Defaults used when the stock recipe is missing or lists no positive wood or stone
            // amount.
            int woodAmount = 3;
            int stoneAmount = 2;
            if (hammerRecipe != null && hammerRecipe.m_resources != null)
            {
                foreach (Piece.Requirement requirement in hammerRecipe.m_resources)
                {
                    if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0)
                    {
                        continue;
                    }
                    if (requirement.m_resItem.name == "Wood")
                    {
                        woodAmount = requirement.m_amount;
                    }
                    else if (requirement.m_resItem.name == "Stone")
                    {
                        stoneAmount = requirement.m_amount;
                    }
                }
            }

            List<Piece.Requirement> resources = new List<Piece.Requirement>();
            GameObject wood = db.GetItemPrefab("Wood");
            GameObject stone = db.GetItemPrefab("Stone");
            // A resource whose prefab is missing is left out, so the recipe may list fewer than
            // two ingredients.
            if (wood != null)
            {
                // Per-level cost uses integer division: 3 wood gives 3 / 2 + 1 = 2 per upgrade
                // level, and 2 stone gives 2 / 2 + 1 = 2.
                resources.Add(new Piece.Requirement
                {
                    m_resItem = wood.GetComponent<ItemDrop>(),
                    m_amount = woodAmount,
                    m_amountPerLevel = woodAmount / 2 + 1,
                    m_recover = true
                });
            }
            if (stone != null)
            {
                resources.Add(new Piece.Requirement
                {
                    m_resItem = stone.GetComponent<ItemDrop>(),
                    m_amount = stoneAmount,
                    m_amountPerLevel = stoneAmount / 2 + 1,
                    m_recover = true
                });
            }
            created.m_resources = resources.ToArray();
            db.m_recipes.Add(created);
        }

        // le nom de la méthode qui recalcule les hachages varie selon la version du jeu
        private static void RefreshItemHashes(ObjectDB db)
        {
            // The first name that exists is invoked once with no arguments; if neither exists,
            // nothing is called.
            foreach (string methodName in new[] { "UpdateRegisters", "UpdateItemHashes" })
            {
                Traverse method = Traverse.Create(db).Method(methodName, Array.Empty<object>());
                if (method.MethodExists())
                {
                    method.GetValue();
                    return;
                }
            }
        }

        // -----------------------------------------------------------------
        // effets empruntés a un autre objet
        // -----------------------------------------------------------------

        private static void AddEffects(ObjectDB db, GameObject hammer)
        {
            // Skipped entirely when the config switch is off, and in that case the flag stays
            // unset.
            if (_effectsAdded || !CreativeMenuPlugin.HammerEffects.Value)
            {
                return;
            }
            _effectsAdded = true;

            string sourceName = CreativeMenuPlugin.HammerEffectsSource.Value;
            GameObject source = db.GetItemPrefab(sourceName);
            if (source == null)
            {
                CreativeMenuPlugin.Log.LogWarning("Effets du marteau : objet introuvable \"" + sourceName + "\".");
                return;
            }

            // Optional debug logging of the source item's full hierarchy, to see which nodes hold
            // effects.
            if (CreativeMenuPlugin.FullLogs)
            {
                DumpHierarchy(source.transform, 0);
            }

            // Effects under the source's attach node are copied onto the hammer's attach node with
            // bounds measured there; the second pass covers everything else while excluding both
            // attach subtrees, so each group is scaled against the matching part of the model.
            Transform sourceAttach = source.transform.Find("attach");
            Transform hammerAttach = hammer.transform.Find("attach");
            int count = 0;
            if (sourceAttach != null && hammerAttach != null)
            {
                count += CopyEffects(sourceAttach, hammerAttach, null, null);
            }
            // The count sums both passes and is only logged.
            count += CopyEffects(source.transform, hammer.transform, sourceAttach, hammerAttach);
            CreativeMenuPlugin.Log.LogInfo("Effets du marteau : " + count + " effet(s) copié(s) depuis " + sourceName + ".");
        }

        /// <summary>
        /// Returns how many top-level effect nodes were copied. Bounds and the target renderer are
        /// measured before any copy is added, so new copies do not change them.
        /// </summary>
        private static int CopyEffects(Transform from, Transform to, Transform fromExclude, Transform toExclude)
        {
            Bounds fromBounds = LocalMeshBounds(from, fromExclude);
            Bounds toBounds = LocalMeshBounds(to, toExclude);
            Renderer target = MainRenderer(to, toExclude);
            List<Transform> copied = new List<Transform>();
            int count = 0;

            // The true argument also includes inactive nodes.
            foreach (Transform node in from.GetComponentsInChildren<Transform>(true))
            {
                if (node == from)
                {
                    continue;
                }
                if (fromExclude != null && node.IsChildOf(fromExclude))
                {
                    continue;
                }
                if (!HasEffect(node))
                {
                    continue;
                }

                // Only the topmost effect node of a branch is copied; its effect descendants come
                // along inside that copy, so they are skipped here to avoid duplicates.
                bool insideCopied = false;
                foreach (Transform done in copied)
                {
                    if (node.IsChildOf(done))
                    {
                        insideCopied = true;
                        break;
                    }
                }
                if (insideCopied)
                {
                    continue;
                }
                copied.Add(node);

                GameObject copy = UnityEngine.Object.Instantiate(node.gameObject, to, false);
                copy.name = node.name + "_creative";
                Strip(copy.transform);
                // GetComponentsInChildren<Component> also counts Transforms, so equal counts mean
                // only Transforms are left after Strip and the copy is dropped.
                if (copy.GetComponentsInChildren<Component>(true).Length
                    <= copy.GetComponentsInChildren<Transform>(true).Length)
                {
                    // plus rien qu'un squelette de transforms
                    UnityEngine.Object.DestroyImmediate(copy);
                    continue;
                }

                bool retargeted = false;
                // All systems are retargeted; the copy is reparented if at least one of them
                // followed a mesh.
                foreach (ParticleSystem ps in copy.GetComponentsInChildren<ParticleSystem>(true))
                {
                    retargeted |= Retarget(ps, target);
                }

                // Mesh-following emitters are attached to the target renderer with an identity
                // local transform. When Retarget returned true but there is no target, the copy is
                // placed like the others.
                if (retargeted && target != null)
                {
                    copy.transform.SetParent(target.transform, false);
                    copy.transform.localPosition = Vector3.zero;
                    copy.transform.localRotation = Quaternion.identity;
                    copy.transform.localScale = Vector3.one;
                }
                else
                {
                    // Otherwise the node's position in the source root's space is scaled into the
                    // hammer's mesh bounds, and its rotation is taken relative to the source root.
                    Vector3 local = from.InverseTransformPoint(node.position);
                    copy.transform.localPosition = Remap(local, fromBounds, toBounds);
                    copy.transform.localRotation = Quaternion.Inverse(from.rotation) * node.rotation;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Particle, light, line and trail components always count as effects; a MeshRenderer
        /// counts only when its materials pass IsEffectMaterial.
        /// </summary>
        private static bool IsEffect(Component component)
        {
            if (component is ParticleSystem || component is ParticleSystemRenderer || component is Light
                || component is LineRenderer || component is TrailRenderer)
            {
                return true;
            }
            MeshRenderer meshRenderer = component as MeshRenderer;
            return meshRenderer != null && IsEffectMaterial(meshRenderer);
        }

        /// <summary>
        /// Checks only the node's own components, not its children.
        /// </summary>
        private static bool HasEffect(Transform node)
        {
            foreach (Component component in node.GetComponents<Component>())
            {
                if (component != null && IsEffect(component))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsEffectMaterial(Renderer renderer)
        {
            foreach (Material material in renderer.sharedMaterials)
            {
                if (material == null || material.shader == null)
                {
                    continue;
                }
                // Shader name and material name are joined and lowercased, so a keyword in either
                // one matches, whatever its case.
                string key = (material.shader.name + " " + material.name).ToLowerInvariant();
                if (key.Contains("particle") || key.Contains("additive") || key.Contains("lightning")
                    || key.Contains("electric") || key.Contains("spark") || key.Contains("glow")
                    || key.Contains("fx") || key.Contains("unlit"))
                {
                    return true;
                }
            }
            return false;
        }

        // ne garde d'une copie que ses effets : branches sans effet, meshes, colliders et
        // composants réseau sont retirés
        private static void Strip(Transform root)
        {
            // Walks the children backwards because DestroyImmediate removes them from the list
            // while the loop runs. A child is kept when any node in its subtree has an effect, and
            // kept children are stripped recursively.
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                Transform child = root.GetChild(i);
                bool keep = false;
                foreach (Transform node in child.GetComponentsInChildren<Transform>(true))
                {
                    if (HasEffect(node))
                    {
                        keep = true;
                        break;
                    }
                }
                if (!keep)
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
                else
                {
                    Strip(child);
                }
            }

            // A MeshFilter next to an effect-material MeshRenderer is kept, since that renderer
            // needs its mesh to draw anything.
            MeshRenderer meshRenderer = root.GetComponent<MeshRenderer>();
            bool effectMesh = meshRenderer != null && IsEffectMaterial(meshRenderer);
            foreach (Component component in root.GetComponents<Component>())
            {
                if (component == null || component is Transform || IsEffect(component))
                {
                    continue;
                }
                if (component is MeshFilter && effectMesh)
                {
                    continue;
                }
                // Only the listed types are removed; any other non-effect component stays on the
                // copy.
                if (component is MeshRenderer || component is MeshFilter || component is SkinnedMeshRenderer
                    || component is Collider || component is Rigidbody || component is ZNetView
                    || component is ItemDrop || component is ZSyncTransform)
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }
        }

        // un émetteur qui suit un mesh est reporté sur le mesh principal du marteau
        private static bool Retarget(ParticleSystem ps, Renderer target)
        {
            // ShapeModule is a struct, but assigning through it changes the particle system
            // itself.
            ParticleSystem.ShapeModule shape = ps.shape;
            if (!shape.enabled)
            {
                return false;
            }
            // Emitters with a disabled shape or a non-mesh shape type return false and are left as
            // they are.
            ParticleSystemShapeType shapeType = shape.shapeType;
            if (shapeType != ParticleSystemShapeType.Mesh
                && shapeType != ParticleSystemShapeType.MeshRenderer
                && shapeType != ParticleSystemShapeType.SkinnedMeshRenderer)
            {
                return false;
            }
            // Returns true for a mesh-based emitter even without a target; the caller then skips
            // reparenting because the target is null.
            if (target == null)
            {
                return true;
            }

            MeshRenderer meshRenderer = target as MeshRenderer;
            SkinnedMeshRenderer skinned = target as SkinnedMeshRenderer;
            if (meshRenderer != null)
            {
                MeshFilter filter = meshRenderer.GetComponent<MeshFilter>();
                // A Mesh-shaped emitter keeps its shape type and just takes the target's mesh; any
                // other case, or a missing MeshFilter, switches it to follow the MeshRenderer.
                if (shape.shapeType == ParticleSystemShapeType.Mesh && filter != null)
                {
                    shape.mesh = filter.sharedMesh;
                }
                else
                {
                    shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                    shape.meshRenderer = meshRenderer;
                }
            }
            else if (skinned != null)
            {
                shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                shape.skinnedMeshRenderer = skinned;
            }
            return true;
        }

        /// <summary>
        /// Picks the renderer whose mesh bounds, scaled by lossyScale, have the largest squared
        /// diagonal. Copies named "_creative" and renderers under the excluded node are ignored,
        /// and null is returned if no renderer has a mesh.
        /// </summary>
        private static Renderer MainRenderer(Transform root, Transform exclude)
        {
            Renderer best = null;
            float bestSize = -1f;
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer))
                {
                    continue;
                }
                if (exclude != null && renderer.transform.IsChildOf(exclude))
                {
                    continue;
                }
                if (renderer.name.EndsWith("_creative"))
                {
                    continue;
                }

                Mesh mesh;
                if (renderer is SkinnedMeshRenderer)
                {
                    mesh = ((SkinnedMeshRenderer)renderer).sharedMesh;
                }
                else
                {
                    MeshFilter filter = renderer.GetComponent<MeshFilter>();
                    mesh = filter != null ? filter.sharedMesh : null;
                }
                if (mesh == null)
                {
                    continue;
                }

                float size = Vector3.Scale(mesh.bounds.size, renderer.transform.lossyScale).sqrMagnitude;
                if (size > bestSize)
                {
                    best = renderer;
                    bestSize = size;
                }
            }
            return best;
        }

        /// <summary>
        /// Writes one log line per node, indented two spaces per depth, listing its components
        /// together with a particle shape type or "off", and the first material and shader of each
        /// renderer; children are visited depth first.
        /// </summary>
        private static void DumpHierarchy(Transform node, int depth)
        {
            StringBuilder line = new StringBuilder();
            line.Append(' ', depth * 2).Append(node.name).Append(" [");
            foreach (Component component in node.GetComponents<Component>())
            {
                if (component == null || component is Transform)
                {
                    continue;
                }
                line.Append(component.GetType().Name);
                ParticleSystem ps = component as ParticleSystem;
                if (ps != null)
                {
                    line.Append("(shape=")
                        .Append(ps.shape.enabled ? ps.shape.shapeType.ToString() : "off")
                        .Append(')');
                }
                Renderer renderer = component as Renderer;
                if (renderer != null && renderer.sharedMaterial != null)
                {
                    line.Append("(").Append(renderer.sharedMaterial.name).Append(" / ")
                        .Append(renderer.sharedMaterial.shader != null ? renderer.sharedMaterial.shader.name : "?")
                        .Append(')');
                }
                line.Append(' ');
            }
            line.Append(']');
            CreativeMenuPlugin.Log.LogInfo("[Effets] " + line);

            for (int i = 0; i < node.childCount; i++)
            {
                DumpHierarchy(node.GetChild(i), depth + 1);
            }
        }

        /// <summary>
        /// Gathers the mesh bounds under root, in root's local space. With no mesh found, it
        /// returns a zero-size box at the origin.
        /// </summary>
        private static Bounds LocalMeshBounds(Transform root, Transform exclude)
        {
            bool any = false;
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null)
                {
                    continue;
                }
                if (exclude != null && filter.transform.IsChildOf(exclude))
                {
                    continue;
                }
                Encapsulate(ref bounds, ref any, root, filter.transform, filter.sharedMesh.bounds);
            }
            foreach (SkinnedMeshRenderer skinned in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skinned.sharedMesh == null)
                {
                    continue;
                }
                if (exclude != null && skinned.transform.IsChildOf(exclude))
                {
                    continue;
                }
                Encapsulate(ref bounds, ref any, root, skinned.transform, skinned.sharedMesh.bounds);
            }
            return bounds;
        }

        private static void Encapsulate(ref Bounds result, ref bool any, Transform root, Transform owner, Bounds meshBounds)
        {
            Vector3 center = meshBounds.center;
            Vector3 extents = meshBounds.extents;
            // The three low bits of the corner index choose the sign on each axis; for example,
            // corner 5 (binary 101) gives +x, -y, +z.
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 point = center + new Vector3(
                    (corner & 1) == 0 ? -extents.x : extents.x,
                    (corner & 2) == 0 ? -extents.y : extents.y,
                    (corner & 4) == 0 ? -extents.z : extents.z);
                // Each corner goes from the mesh owner's space through world space into root's
                // space, so rotation and scale in between are taken into account.
                Vector3 local = root.InverseTransformPoint(owner.TransformPoint(point));
                // The first point starts the box instead of growing the initial zero box, which
                // would otherwise always include the origin.
                if (!any)
                {
                    result = new Bounds(local, Vector3.zero);
                    any = true;
                }
                else
                {
                    result.Encapsulate(local);
                }
            }
        }

        /// <summary>
        /// Maps each axis linearly from one box to the other. For example, a from center of 0 and
        /// size 2 with a to center of 1 and size 4 sends 0.5 to 1 + 0.5 * (4 / 2) = 2. An axis
        /// whose from size is nearly zero takes the to center.
        /// </summary>
        private static Vector3 Remap(Vector3 point, Bounds from, Bounds to)
        {
            Vector3 result = to.center;
            for (int axis = 0; axis < 3; axis++)
            {
                float size = from.size[axis];
                if (size > 0.0001f)
                {
                    result[axis] = to.center[axis] + (point[axis] - from.center[axis]) * (to.size[axis] / size);
                }
            }
            return result;
        }

        /// <summary>
        /// Every non-null material slot is replaced by a new copy renamed with "_creative", so the
        /// materials shared with the stock hammer are not changed. Only materials with a _Color
        /// property get the blue tint.
        /// </summary>
        private static void TintRenderers(GameObject prefab)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null)
                    {
                        continue;
                    }
                    Material tinted = new Material(materials[i]);
                    tinted.name = materials[i].name + "_creative";
                    if (tinted.HasProperty("_Color"))
                    {
                        tinted.color = Blue;
                    }
                    materials[i] = tinted;
                }
                // The edited array has to be assigned back for the renderer to use the new
                // materials.
                renderer.sharedMaterials = materials;
            }
        }
    }
}
