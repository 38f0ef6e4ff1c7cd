/*
 * Places items as frozen decoration and removes them on demand. Spawn instantiates the item, marks
 * it with a flag in its network data and freezes it. OnItemAwake reads that flag, so decoration
 * that is loaded again freezes again. TryRemoveAimed casts a ray from the camera, accepts only
 * flagged items in areas the player may access, and records the removal in History before
 * destroying the object.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// Mode placement libre : spawn + gel (collisions, sol, flottaison, particules) + suppression [E].
    internal static class CreativeDecor
    {
        /// <summary>
        /// Hashed key of the decor flag stored in the object's network data; IsDecor and Spawn must
        /// use the same key.
        /// </summary>
        private static readonly int FlagKey = "CreativeMenu_decor".GetStableHashCode();
        /// <summary>
        /// Accessors for private ItemDrop fields, read and written directly by Spawn, IsDecor,
        /// Freeze and TryRemoveAimed.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemDrop, ZNetView> NView = AccessTools.FieldRefAccess<ItemDrop, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<ItemDrop, Rigidbody> Body = AccessTools.FieldRefAccess<ItemDrop, Rigidbody>("m_body");

        internal static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
        {
            GameObject go = Object.Instantiate(prefab, pos, rot);
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop != null)
            {
                // The flag is written only when the network view is valid; without it the object
                // is frozen now but will not be recognised as decor later.
                ZNetView nview = NView(drop);
                if (nview != null && nview.IsValid())
                {
                    nview.GetZDO().Set(FlagKey, true);
                }
                Freeze(drop);
            }
            return go;
        }

        internal static bool IsDecor(ItemDrop drop)
        {
            if (drop == null)
            {
                return false;
            }
            ZNetView nview = NView(drop);
            // False for null, for a missing or invalid network view, or when the flag was never
            // set.
            return nview != null && nview.IsValid() && nview.GetZDO().GetBool(FlagKey, false);
        }

        internal static void OnItemAwake(ItemDrop drop)
        {
            if (IsDecor(drop))
            {
                Freeze(drop);
            }
        }

        /// <summary>
        /// Removes the rigidbody and clears the ItemDrop field so its code sees null rather than a
        /// destroyed component. It also stops floating, moves colliders onto piece layers and shows
        /// the placed model.
        /// </summary>
        private static void Freeze(ItemDrop drop)
        {
            Rigidbody body = Body(drop);
            if (body != null)
            {
                Object.Destroy(body);
                Body(drop) = null;
            }
            Floating floating = drop.GetComponent<Floating>();
            if (floating != null)
            {
                floating.enabled = false;
            }
            int solid = LayerMask.NameToLayer("piece"); // décor solide (collisions joueur comprises)
            int soft = LayerMask.NameToLayer("piece_nonsolid"); // mesh illisible : couche non solide
            // Inactive children are included; trigger colliders keep their layer.
            foreach (Collider col in drop.GetComponentsInChildren<Collider>(true))
            {
                if (col.isTrigger)
                {
                    continue;
                }
                MeshCollider mc = col as MeshCollider;
                // Mesh colliders whose mesh is not readable go to the non-solid layer; every other
                // collider becomes solid.
                bool unreadableMesh = mc != null && mc.sharedMesh != null && !mc.sharedMesh.isReadable;
                col.gameObject.layer = unreadableMesh ? soft : solid;
            }
            // Affiche le modèle placé plutôt que l'objet au sol.
            if (drop.m_pieceDisabledObj != null)
            {
                drop.m_pieceDisabledObj.SetActive(false);
            }
            if (drop.m_pieceEnableObj != null)
            {
                drop.m_pieceEnableObj.SetActive(true);
            }
            if (CreativeMenuPlugin.HideDecorParticles.Value)
            {
                HideParticles(drop.gameObject);
            }
        }

        /// Coupe toutes les particules du décor.
        private static void HideParticles(GameObject go)
        {
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }

        /// Supprime le décor pointé (droits ward, historique annulable) : true = supprimé.
        internal static bool TryRemoveAimed()
        {
            if (GameCamera.instance == null)
            {
                return false;
            }
            Transform cam = GameCamera.instance.transform;
            // Layers that can hold a decor collider, so items standing in front of pieces can be
            // hit as well.
            int mask = LayerMask.GetMask("piece", "piece_nonsolid", "item", "Default", "Default_small");
            RaycastHit hit;
            // Reach is 50 units from the camera along its forward axis.
            if (!Physics.Raycast(cam.position, cam.forward, out hit, 50f, mask) || hit.collider == null)
            {
                return false;
            }
            // Resolves a hit on a child collider to the owning item.
            ItemDrop drop = hit.collider.GetComponentInParent<ItemDrop>();
            if (!IsDecor(drop))
            {
                return false; // pas un décor → flux normal
            }
            // Area access is checked before anything is recorded, so a refused removal leaves no
            // history entry.
            if (!PrivateArea.CheckAccess(drop.transform.position, 0f, true, false))
            {
                return false; // zone protégée
            }
            // The prefab name and transform are read before destruction, which Undo needs to
            // recreate the object.
            History.RecordRemoved(Utils.GetPrefabName(drop.gameObject), drop.transform.position, drop.transform.rotation);
            // Ownership is claimed first so the object is destroyed as its owner.
            NView(drop).ClaimOwnership();
            ZNetScene.instance.Destroy(drop.gameObject);
            return true;
        }

        /// <summary>
        /// Adds the bound Remove key and its label only when a key string is returned; otherwise it
        /// shows the name alone.
        /// </summary>
        internal static string HoverText(ItemDrop drop)
        {
            string key = Localization.instance != null ? Localization.instance.GetBoundKeyString("Remove", true) : string.Empty;
            string name = CreativeCatalog.Loc(drop.m_itemData.m_shared.m_name, drop.name);
            return key.Length > 0 ? name + "\n[<color=yellow><b>" + key + "</b></color>] " + Lang.Get("decor_remove") : name;
        }
    }
}
