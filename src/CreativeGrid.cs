/*
 * Shows a long list of catalog entries in a scrollable, column-fitted grid while creating only
 * enough cell objects to cover the visible rows plus two spare rows. The constructor builds a
 * masked viewport, a top-anchored content rect, a ScrollRect and the fixed cell pool. SetData
 * swaps the list, resizes the content to fit every row and then calls Refresh. Refresh maps each
 * pooled cell to a row and column under the current scroll offset, moves it there and binds its
 * entry, asking IsSelected for each one. Cells hold a reference to the grid and report input back
 * through the Raise methods, which forward to the optional callbacks.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>Phases of a cell drag: OnBeginDrag (left button only), OnDrag and OnEndDrag.</summary>
    internal enum DragPhase { Begin, Move, End }

    // The virtualized inventory grid.
    //
    // This grid draws only the rows currently in view from a small fixed pool of
    // reusable cells, instead of instantiating one widget per entry.
    //
    // Scrolling just recycles cells into new positions and rebinds them. The content
    // rect is anchored top-left and resized to the needed height, so the ScrollRect
    // scrolls correctly; the scroll bar is supplied by the caller and driven here.
    internal sealed class CreativeGrid
    {
        // Footprint of one cell.
        internal const float CellSize = 64f;
        private const float Spacing = 7f;
        private const float TopPad = 8f;

        private readonly ScrollRect _scroll;
        private readonly RectTransform _content;
        private readonly TextMeshProUGUI _empty;
        private readonly List<CreativeCell> _pool = new List<CreativeCell>();
        private readonly int _cols;
        /// <summary>
        /// Distance from one cell's origin to the next, 64 + 7 = 71, used for both columns and
        /// rows.
        /// </summary>
        private readonly float _stride;
        /// <summary>
        /// Horizontal offset that centres the block of columns inside the view.
        /// </summary>
        private readonly float _leftPad;
        private readonly float _viewHeight;

        /// <summary>
        /// Replaced by reference in SetData, so the caller's list is the one that is read on every
        /// Refresh.
        /// </summary>
        private List<CatalogEntry> _data = new List<CatalogEntry>();

        internal Action<CatalogEntry, PointerEventData> Clicked;
        internal Action<CatalogEntry> Hovered;
        internal Action<CatalogEntry, PointerEventData, DragPhase> Dragged;
        /// <summary>
        /// Queried once per bound cell on each Refresh. When it is null, no cell is marked as
        /// selected.
        /// </summary>
        internal Func<CatalogEntry, bool> IsSelected;

        internal CreativeGrid(RectTransform host, Vector2 viewSize, Scrollbar scrollbar)
        {
            _viewHeight = viewSize.y;
            _stride = CellSize + Spacing;
            // Keeps 12 units of width out of the fit, and adding Spacing back lets the last column
            // go without a trailing gap. Example: a width of 500 gives (500 - 12 + 7) / 71 = 6.97,
            // so 6 columns. At least one column is always kept.
            _cols = Mathf.Max(1, Mathf.FloorToInt((viewSize.x - 12f + Spacing) / _stride));
            // Continuing the example, 6 columns span 6 * 71 - 7 = 419, so each side gets (500 -
            // 419) / 2 = 40.5.
            _leftPad = Mathf.Max(0f, (viewSize.x - (_cols * _stride - Spacing)) * 0.5f);

            // Clipping viewport. RectMask2D, not Mask: no stencil needed.
            RectTransform viewport = UiKit.NewRect("Viewport", host, Vector2.zero, viewSize);
            viewport.gameObject.AddComponent<RectMask2D>();
            Image viewportBg = viewport.gameObject.AddComponent<Image>();
            viewportBg.color = new Color(0f, 0f, 0f, 0f);   // fully transparent; Image needs it to be a raycast target

            _content = UiKit.NewRect("Content", viewport, Vector2.zero, new Vector2(0f, viewSize.y));
            // The content is stretched horizontally and pinned to the top with a top-left pivot. A
            // positive anchoredPosition.y therefore means scrolled down by that many units, and
            // cell y positions are negative.
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0f, 1f);
            _content.anchoredPosition = Vector2.zero;
            _content.sizeDelta = new Vector2(0f, viewSize.y);

            _scroll = host.gameObject.AddComponent<ScrollRect>();
            _scroll.viewport = viewport;
            _scroll.content = _content;
            _scroll.horizontal = false;
            _scroll.vertical = true;
            _scroll.movementType = ScrollRect.MovementType.Clamped;
            _scroll.inertia = false;
            _scroll.scrollSensitivity = 45f;

            if (scrollbar != null)
            {
                _scroll.verticalScrollbar = scrollbar;
                _scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            }

            // Every scroll change, whether from the wheel, dragging or the scrollbar, rebinds the
            // pool to the new window.
            _scroll.onValueChanged.AddListener(delegate { Refresh(); });

            _empty = UiKit.NewText("Empty", viewport, new Vector2(20f, 0f), new Vector2(viewSize.x - 40f, viewSize.y),
                string.Empty, 18f, UiKit.TextDim, TextAlignmentOptions.Center, true);

            // One pool, enough rows to cover the viewport plus two rows of overdraw.
            Sprite slotSprite;
            Image.Type slotType;
            UiKit.GetSlotStyle(out slotSprite, out slotType);

            // A view height of 400 gives ceil(400 / 71) + 2 = 8 rows. With 6 columns the pool
            // holds 48 cells.
            int rows = Mathf.CeilToInt(viewSize.y / _stride) + 2;
            for (int i = 0; i < rows * _cols; i++)
            {
                _pool.Add(CreateCell(slotSprite, slotType));
            }
        }

        private CreativeCell CreateCell(Sprite slotSprite, Image.Type slotType)
        {
            Vector2 cellSize = new Vector2(CellSize, CellSize);
            RectTransform rt = UiKit.NewRect("Cell", _content, Vector2.zero, cellSize);

            Image bg = rt.gameObject.AddComponent<Image>();
            if (slotSprite != null)
            {
                bg.sprite = slotSprite;
                bg.type = slotType;
            }
            bg.color = UiKit.SlotTint;
            bg.raycastTarget = true;

            CreativeCell cell = rt.gameObject.AddComponent<CreativeCell>();
            cell.Grid = this;
            cell.Rect = rt;
            cell.Background = bg;

            // 50px icon centered in the 64px cell.
            Image icon = UiKit.NewImage("Icon", rt, new Vector2(7f, 7f),
                new Vector2(CellSize - 2 * TopPad + 2f, CellSize - 2 * TopPad + 2f), Color.white);
            icon.preserveAspect = true;
            cell.Icon = icon;

            cell.Fallback = UiKit.NewText("Fallback", rt, Vector2.zero, cellSize, "?", 30f,
                UiKit.Gold, TextAlignmentOptions.Center, false);

            // Favourite pip: a small gold diamond.
            cell.Favorite = UiKit.NewDiamond(rt, new Vector2(CellSize - 9f, 9f), 9f, UiKit.Gold);

            cell.HotbarNumber = UiKit.NewText("Hotbar", rt, new Vector2(5f, CellSize - 20f), new Vector2(20f, 18f),
                string.Empty, 14f, UiKit.TextColor, TextAlignmentOptions.BottomLeft, false);
            cell.HotbarNumber.fontStyle = FontStyles.Bold;

            cell.DlcTag = UiKit.NewText("Dlc", rt, new Vector2(0f, CellSize - 18f), new Vector2(CellSize - 4f, 16f),
                "DLC", 11f, UiKit.Red, TextAlignmentOptions.BottomRight, false);
            cell.DlcTag.fontStyle = FontStyles.Bold;

            cell.Selection = UiKit.NewOutline(rt, cellSize, UiKit.Gold, 3f);

            // New cells start hidden. Refresh shows only those that map to an existing entry.
            rt.gameObject.SetActive(false);
            return cell;
        }

        internal int Count { get { return _data.Count; } }
        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        internal CatalogEntry First { get { return _data.Count > 0 ? _data[0] : null; } }

        internal void SetData(List<CatalogEntry> data, bool keepScroll, string emptyMessage)
        {
            _data = data;

            // Float division rounds a partial last row up. Example: 100 entries in 6 columns gives
            // ceil(16.67) = 17 rows.
            int rows = Mathf.CeilToInt(data.Count / (float)_cols);
            // For 17 rows the height is 17 * 71 - 7 + 16 = 1216. It is never shorter than the
            // view, so the clamp range below stays non-negative.
            float height = Mathf.Max(_viewHeight, rows * _stride - Spacing + 2 * TopPad);

            // Read before resizing so the old offset can be restored and clamped to the new
            // height.
            float savedScroll = _content.anchoredPosition.y;
            _content.sizeDelta = new Vector2(0f, height);
            _content.anchoredPosition = new Vector2(0f, keepScroll
                ? Mathf.Clamp(savedScroll, 0f, height - _viewHeight) : 0f);

            _empty.text = data.Count == 0 ? emptyMessage : string.Empty;
            Refresh();
        }

        internal float ScrollY
        {
            get { return _content.anchoredPosition.y; }
            set
            {
                // The upper bound is content height minus view height. It is 0 when everything
                // fits, so the grid cannot scroll at all.
                float max = Mathf.Max(0f, _content.sizeDelta.y - _viewHeight);
                _content.anchoredPosition = new Vector2(0f, Mathf.Clamp(value, 0f, max));
                Refresh();
            }
        }

        // Rebind the pool to the window of rows currently visible. Called on every
        // scroll change and after every data change.
        internal void Refresh()
        {
            float scrollY = Mathf.Max(0f, _content.anchoredPosition.y);
            // The first row whose cells may be visible, with TopPad taken off first. Example:
            // scrollY 300 gives floor(292 / 71) = 4. The pool then covers rows 4 through 11.
            int firstRow = Mathf.Max(0, Mathf.FloorToInt((scrollY - TopPad) / _stride));

            for (int i = 0; i < _pool.Count; i++)
            {
                CreativeCell cell = _pool[i];
                // Pool slots are laid out in row-major order, so slot i always keeps the same
                // column while its row moves with the scroll.
                int row = firstRow + i / _cols;
                int col = i % _cols;
                int index = row * _cols + col;

                // Slots past the end of the data are hidden and cleared, so a recycled cell keeps
                // no old entry. This covers the bottom of the list and the empty state.
                if (index >= _data.Count)
                {
                    if (cell.gameObject.activeSelf) cell.gameObject.SetActive(false);
                    cell.Entry = null;
                    continue;
                }

                if (!cell.gameObject.activeSelf) cell.gameObject.SetActive(true);
                // Uses the same stride and padding as SetData's height, so the last row ends
                // TopPad above the content's bottom.
                cell.Rect.anchoredPosition = new Vector2(_leftPad + col * _stride, -(TopPad + row * _stride));

                CatalogEntry entry = _data[index];
                cell.Bind(entry, IsSelected != null && IsSelected(entry));
            }
        }

        /// <summary>
        /// Each callback is optional. If no listener is attached, the event is simply dropped.
        /// </summary>
        internal void RaiseClick(CatalogEntry entry, PointerEventData e) { if (Clicked != null) Clicked(entry, e); }
        internal void RaiseHover(CatalogEntry entry) { if (Hovered != null) Hovered(entry); }
        internal void RaiseDrag(CatalogEntry entry, PointerEventData e, DragPhase phase) { if (Dragged != null) Dragged(entry, e, phase); }
    }
}
