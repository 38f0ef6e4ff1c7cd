/*
 * CreativeCell is one catalogue grid slot: Bind redraws it for an entry, and pointer and drag
 * events are forwarded to its CreativeGrid. CreativeDecor turns items into fixed decorations.
 * Spawn writes a flag on the item's ZDO and freezes it, and because the flag lives on the ZDO,
 * OnItemAwake freezes the object again each time it is loaded. TryRemoveAimed raycasts from the
 * camera, requires the flag and area access, records the removal in History for undo, then
 * destroys the object through the scene.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    internal sealed class CreativeCell : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Null until the first Bind. Click and drag start ignore a null entry, but hover passes it
        /// on.
        /// </summary>
        internal CatalogEntry Entry;
        internal RectTransform Rect;
        internal Image Background;
        internal Image Icon;
        internal TextMeshProUGUI Fallback;
        internal Image Favorite;
        internal TextMeshProUGUI HotbarNumber;
        internal TextMeshProUGUI DlcTag;
        internal GameObject Selection;
        internal CreativeGrid Grid;
        private bool _hovered;

        internal void Bind(CatalogEntry entry, bool selected)
        {
            Entry = entry;
            // With no icon the fallback text takes the icon's place.
            bool hasIcon = entry.Icon != null;
            Icon.sprite = entry.Icon;
            Icon.enabled = hasIcon;
            // An unowned DLC entry shows its icon at 35% alpha together with the DLC tag.
            Icon.color = entry.DlcOwned ? Color.white : new Color(1f, 1f, 1f, 0.35f);
            Fallback.enabled = !hasIcon;
            Favorite.enabled = UserData.IsFavorite(entry.PrefabName);
            // Only a slot number above 0 is shown; otherwise the label is cleared.
            int hotbarSlot = UserData.HotbarNumberOf(entry.PrefabName);
            HotbarNumber.text = hotbarSlot > 0 ? hotbarSlot.ToString() : string.Empty;
            DlcTag.enabled = !entry.DlcOwned;
            Selection.SetActive(selected);
            // Cells are rebound while the pointer may still be over them, so the hover tint is
            // kept from the stored state.
            Background.color = _hovered ? UiKit.SlotHover : UiKit.SlotTint;
        }

        public void OnPointerClick(PointerEventData e) { if (Entry != null) { Grid.RaiseClick(Entry, e); } }
        public void OnPointerEnter(PointerEventData e) { _hovered = true; Background.color = UiKit.SlotHover; Grid.RaiseHover(Entry); }
        public void OnPointerExit(PointerEventData e) { _hovered = false; Background.color = UiKit.SlotTint; Grid.RaiseHover(null); }

        /// <summary>
        /// Only the left button starts a drag; move and end events are forwarded whatever the
        /// button.
        /// </summary>
        public void OnBeginDrag(PointerEventData e) { if (Entry != null && e.button == PointerEventData.InputButton.Left) Grid.RaiseDrag(Entry, e, DragPhase.Begin); }
        public void OnDrag(PointerEventData e) { Grid.RaiseDrag(Entry, e, DragPhase.Move); }
        public void OnEndDrag(PointerEventData e) { Grid.RaiseDrag(Entry, e, DragPhase.End); }
    }
    internal static class CreativeDecor
    {
        /// <summary>
        /// The ZDO key of the decor flag is hashed from a fixed string, so every peer reads and
        /// writes the same key.
        /// </summary>
        private static readonly int FlagKey = "CreativeMenu_decor".GetStableHashCode();
        /// <summary>
        /// Field refs reach ItemDrop's private network view and rigidbody; Freeze also writes the
        /// rigidbody field through its ref.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemDrop, ZNetView> NView = AccessTools.FieldRefAccess<ItemDrop, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<ItemDrop, Rigidbody> Body = AccessTools.FieldRefAccess<ItemDrop, Rigidbody>("m_body");

        // Instancie un objet comme décor : marqué sur son ZDO et figé sur place.
        internal static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
        {
            // Without a valid network view the flag is not written, so only this instance is
            // frozen and it will not be frozen again on reload.
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, rot);
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop != null)
            {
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
            // Defaults to false, so ordinary dropped items are never treated as decor.
            return nview != null && nview.IsValid() && nview.GetZDO().GetBool(FlagKey, false);
        }

        // À l'Awake d'un objet, fige ceux que leur ZDO marque comme décor.
        internal static void OnItemAwake(ItemDrop drop)
        {
            if (IsDecor(drop))
            {
                Freeze(drop);
            }
        }

        // Fige l'objet en place, façon pièce du jeu : sans rigidbody ni flottaison.
        private static void Freeze(ItemDrop drop)
        {
            // The field is cleared through the ref after the destroy, so ItemDrop no longer holds
            // the removed body.
            Rigidbody body = Body(drop);
            if (body != null)
            {
                UnityEngine.Object.Destroy(body);
                Body(drop) = null;
            }

            Floating floating = drop.GetComponent<Floating>();
            if (floating != null)
            {
                floating.enabled = false;
            }

            // Couche de collision d'une pièce : le joueur marche dessus. Un collider à maillage
            // non lisible passe sur la couche non solide.
            int solidLayer = LayerMask.NameToLayer("piece");
            int nonSolidLayer = LayerMask.NameToLayer("piece_nonsolid");
            foreach (Collider collider in drop.GetComponentsInChildren<Collider>(true))
            {
                // Trigger colliders keep their layer; every other collider, readable or not a mesh
                // at all, goes on the piece layer.
                if (collider.isTrigger)
                {
                    continue;
                }

                MeshCollider mesh = collider as MeshCollider;
                bool unreadable = mesh != null && mesh.sharedMesh != null && !mesh.sharedMesh.isReadable;
                collider.gameObject.layer = unreadable ? nonSolidLayer : solidLayer;
            }

            // Certains objets embarquent leur version « pièce » : on l'affiche et on masque
            // la partie propre à l'objet.
            if (drop.m_pieceDisabledObj != null)
            {
                drop.m_pieceDisabledObj.SetActive(false);
            }

            if (drop.m_pieceEnableObj != null)
            {
                drop.m_pieceEnableObj.SetActive(true);
            }

            // Certains objets embarquent braises ou flammèches : la préférence les masque
            // où qu'ils soient dans l'objet.
            if (CreativeMenuPlugin.HideDecorParticles.Value)
            {
                HideParticles(drop.gameObject);
            }
        }

        private static void HideParticles(GameObject go)
        {
            foreach (ParticleSystem particle in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Stopping with children and clearing removes particles already emitted, and
                // disabling the renderer hides anything restarted later.
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ParticleSystemRenderer renderer = particle.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }

        internal static bool TryRemoveAimed()
        {
            if (GameCamera.instance == null)
            {
                return false;
            }

            Transform cam = GameCamera.instance.transform;
            // Casts up to 50 units and takes only the nearest hit on these layers, so a wall in
            // front of the decor blocks its removal.
            int mask = LayerMask.GetMask("piece", "piece_nonsolid", "item", "Default", "Default_small");
            if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, mask) || hit.collider == null)
            {
                return false;
            }

            ItemDrop drop = hit.collider.GetComponentInParent<ItemDrop>();
            // Removal needs both the decor flag and access to the protected area at the object's
            // position; otherwise nothing changes and false is returned.
            if (!IsDecor(drop) || !PrivateArea.CheckAccess(drop.transform.position, 0f, true, false))
            {
                return false;
            }

            // Recorded before the destroy, while the prefab name and transform can still be read.
            History.RecordRemoved(Utils.GetPrefabName(drop.gameObject), drop.transform.position, drop.transform.rotation);
            // The scene destroy is issued only after this client has claimed ownership of the
            // object.
            NView(drop).ClaimOwnership();
            ZNetScene.instance.Destroy(drop.gameObject);
            return true;
        }

        // Ligne d'aide du survol.
        internal static string HoverText(ItemDrop drop)
        {
            // Without localization the key string is empty and the hover shows only the name.
            string key = Localization.instance != null ? Localization.instance.GetBoundKeyString("Remove", true) : string.Empty;
            string name = CreativeCatalog.Loc(drop.m_itemData.m_shared.m_name, drop.name);
            // With the Remove key bound to E, this yields the name, then a line with a yellow bold
            // "[E]" followed by the removal text.
            return key.Length > 0 ? name + "\n[<color=yellow><b>" + key + "</b></color>] " + Lang.Get("decor_remove") : name;
        }
    }
}
