/*
 * Each slot passes clicks and drops to CreativeMenuUI, which holds the dragged entry and the slot
 * assignments, and uses its own background colour as hover feedback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

internal sealed class MenuHotbarSlot : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IDropHandler
{
    internal int Index;
    internal Image Background = null!;
    internal Image Icon = null!;
    internal TextMeshProUGUI Label = null!;

    private static readonly Color Normal = UiKit.SlotTint;

    public void OnDrop(PointerEventData e)
    {
        if (CreativeMenuUI.DraggedEntry != null)
        {
            CreativeMenuUI.AssignHotbar(Index, CreativeMenuUI.DraggedEntry);
        }
        // The colour is reset even when nothing was dragged, because OnPointerEnter may have left
        // the drop highlight on.
        Background.color = Normal;
    }

    public void OnPointerClick(PointerEventData e) { CreativeMenuUI.OnHotbarSlotClicked(Index, e); }
    public void OnPointerEnter(PointerEventData e)
    {
        // The drop-target colour shows only while a drag is in progress; otherwise the slot gets a
        // lighter shade than Normal.
        Background.color = CreativeMenuUI.DraggedEntry != null ? UiKit.SlotHover : new Color(0.7f, 0.58f, 0.4f, 1f);
    }
    public void OnPointerExit(PointerEventData e) { Background.color = Normal; }
}
