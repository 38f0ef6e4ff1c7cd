/*
 * A grid cell that shows one catalogue entry and forwards pointer events to its CreativeGrid. Bind
 * refreshes every visual from the entry and from UserData (favourite, hotbar number), so it must
 * be called again after either of them changes. Hover state lives on the cell, so a cell that is
 * rebound while under the pointer keeps its hover tint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ValheimCreativeMenu
{
    /// Case de la grille du catalogue : icône, favori, numéro de barre rapide, clic, survol et glisser.
    internal sealed class CreativeCell : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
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
        /// <summary>
        /// Survives Bind, so the background tint stays correct when the grid rebinds a cell the
        /// pointer is still over.
        /// </summary>
        private bool _hovered;

        internal void Bind(CatalogEntry entry, bool selected)
        {
            Entry = entry;
            bool hasIcon = entry.Icon != null;
            Icon.sprite = entry.Icon;
            Icon.enabled = hasIcon;
            // Entries from a DLC that is not owned are shown at reduced opacity and tagged.
            Icon.color = entry.DlcOwned ? Color.white : new Color(1f, 1f, 1f, 0.35f);
            Fallback.enabled = !hasIcon;
            Favorite.enabled = UserData.IsFavorite(entry.PrefabName);
            int hotbar = UserData.HotbarNumberOf(entry.PrefabName);
            // A hotbar number of 0 or less shows no number.
            HotbarNumber.text = hotbar > 0 ? hotbar.ToString() : string.Empty;
            DlcTag.enabled = !entry.DlcOwned;
            Selection.SetActive(selected);
            Background.color = _hovered ? UiKit.SlotHover : UiKit.SlotTint;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Entry != null)
            {
                Grid.RaiseClick(Entry, eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            Background.color = UiKit.SlotHover;
            // Hover is raised even when Entry is null; exit always raises null.
            Grid.RaiseHover(Entry);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            Background.color = UiKit.SlotTint;
            Grid.RaiseHover(null);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only a left-button drag on a bound cell begins; Move and End are forwarded without
            // checks, so the grid receives them for any drag the cell reports.
            if (Entry != null && eventData.button == PointerEventData.InputButton.Left)
            {
                Grid.RaiseDrag(Entry, eventData, DragPhase.Begin);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            Grid.RaiseDrag(Entry, eventData, DragPhase.Move);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Grid.RaiseDrag(Entry, eventData, DragPhase.End);
        }
    }
}
