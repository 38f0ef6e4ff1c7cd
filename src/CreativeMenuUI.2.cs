/*
 * Builds and drives a creative-mode window laid out in fixed canvas units over the game's
 * inventory. The sidebar picks a category and source, the search field and grid list matching
 * catalogue entries, the details panel edits quantity, quality, variant, level and tamed options,
 * and the bottom strip shows eight hotbar slots. All state lives in static fields, so the chosen
 * tab, search, scroll and options survive closing the window and rebuilding it. Opening goes
 * through RequestOpenFromHammer, which may show the inventory first and let Tick finish the open
 * once it is visible; Tick also closes the menu when access is lost or the inventory goes away.
 * Grid clicks, hotbar clicks and the action buttons all lead to Select and Run, which hand the
 * entry and the options from CurrentOptions to CreativeActions.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// The creative menu: a wide window that opens over the base game's inventory, with the category
    /// sidebar on the left, the grid of items in the middle, the details panel on the right, and the
    /// hotbar strip along the bottom as a band separated from the grid by its own gap.
    /// </summary>
    internal static class CreativeMenuUI
    {
        // Canvas units. Everything is positioned in this space and the window is fitted to the screen
        // afterwards, so the menu looks the same at any resolution or UI scale.
        private const float W = 1180f;
        private const float H = 720f;
        private const float Pad = 20f;
        /// <summary>
        /// BodyTop is the y where the sidebar, the search bar and the details panel begin; y grows
        /// downward in these units, as GridTop (114) below BodyTop and FooterTop (672) near the 720
        /// bottom show.
        /// </summary>
        private const float BodyTop = 64f;

        /// <summary>
        /// Widths of the left sidebar and the right details panel; the main column takes whatever
        /// remains between them (see MainW).
        /// </summary>
        private const float SideW = 210f;
        private const float DetailW = 270f;

        // The grid, the strip, the gap which separates them, and the footer.
        private const float GridTop = 114f;
        /// <summary>
        /// GridBottom (584) leaves a 12-unit gap before StripTop (596), the band the hotbar strip
        /// sits in; the footer starts at 672 and its 28-unit height ends at 700, inside the
        /// 720-high window.
        /// </summary>
        private const float GridBottom = 584f;
        private const float StripTop = 596f;
        private const float FooterTop = 672f;
        /// <summary>
        /// Vertical distance between sidebar tabs; each tab is 36 high, so neighbouring tabs are 4
        /// units apart.
        /// </summary>
        private const float TabStep = 40f;

        /// <summary>
        /// Filter and selection state, kept across close, reopen and rebuilds; Build applies _tab,
        /// _source and _search to the new controls. _selectedPrefab holds a prefab name rather than
        /// an entry, so the selection is looked up through the catalogue each time it is used.
        /// </summary>
        private static Category _tab = Category.All;
        private static SourceFilter _source = SourceFilter.All;
        private static string _search = string.Empty;
        private static float _scrollY;
        /// <summary>
        /// Catalogue version the grid last showed; -1 never matches, which forces Open to refilter.
        /// </summary>
        private static int _shownVersion = -1;
        private static string _selectedPrefab;

        /// <summary>
        /// Options edited in the details panel. _quantity stays within 1..9999, _quality is at
        /// least 1, _variant at least 0 and _level within 1..7; RefreshOptions further clamps
        /// quality and variant to the selected entry.
        /// </summary>
        private static int _quantity = 1;
        private static bool _useMax;
        private static int _quality = 1;
        private static int _variant;
        private static int _level = 1;
        private static bool _tamed;

        /// <summary>
        /// References into the built window; all null until Build runs, and set back to null by
        /// OnInventoryAwake.
        /// </summary>
        private static GameObject _window;
        private static RectTransform _windowRect;
        private static TMP_InputField _searchField;
        private static TextMeshProUGUI _counter;
        private static TextMeshProUGUI _footer;
        private static CreativeGrid _grid;
        private static Button _clearButton;

        private static Image _detailIcon;
        private static TextMeshProUGUI _detailFallback;
        private static TextMeshProUGUI _detailName;
        private static TextMeshProUGUI _detailInfo;
        private static TextMeshProUGUI _detailDesc;
        private static Image _detailFavorite;
        private static Button _favoriteButton;
        private static TMP_InputField _qtyField;
        private static Button _maxButton;
        private static TextMeshProUGUI _qualityValue;
        private static TextMeshProUGUI _variantValue;
        private static TextMeshProUGUI _levelValue;
        private static Button _tamedButton;
        /// <summary>
        /// Each option row has its own CanvasGroup so SetRow can dim and disable a whole row at
        /// once.
        /// </summary>
        private static CanvasGroup _rowQuantity;
        private static CanvasGroup _rowQuality;
        private static CanvasGroup _rowVariant;
        private static CanvasGroup _rowLevel;
        private static CanvasGroup _rowTamed;
        private static Button _primaryButton;
        private static Button _secondaryButton;
        private static Button _tertiaryButton;
        private static GameObject _detailRoot;
        private static TextMeshProUGUI _detailEmpty;

        /// <summary>
        /// The ghost image follows the pointer while a grid cell is dragged. DraggedEntry is
        /// internal so code outside this class can read which entry is being dragged; it is null
        /// whenever no drag is active.
        /// </summary>
        private static Image _dragGhost;
        internal static CatalogEntry DraggedEntry;
        /// <summary>
        /// Entry under the pointer, used by the number-key shortcuts in Tick.
        /// </summary>
        private static CatalogEntry _hovered;

        /// <summary>
        /// Sidebar and source buttons looked up by their value, so the current choice can be
        /// highlighted.
        /// </summary>
        private static readonly Dictionary<Category, Button> TabButtons = new Dictionary<Category, Button>();
        private static readonly Dictionary<SourceFilter, Button> SourceButtons = new Dictionary<SourceFilter, Button>();
        private static readonly List<MenuHotbarSlot> Slots = new List<MenuHotbarSlot>();
        /// <summary>
        /// Reused by every ApplyFilter pass and handed to the grid.
        /// </summary>
        private static readonly List<CatalogEntry> Filtered = new List<CatalogEntry>();
        /// <summary>
        /// Ladder used by the quantity - and + buttons; see StepQuantity.
        /// </summary>
        private static readonly int[] QuantitySteps = { 1, 5, 10, 20, 50, 100, 250, 500, 999 };

        /// <summary>
        /// Both hold an unscaled-time deadline, or -1 when inactive: the clear-inventory
        /// confirmation window and the wait for the inventory to appear before opening.
        /// </summary>
        private static float _clearConfirmUntil = -1f;
        private static float _openPendingUntil = -1f;

        // The base inventory's canvas group, and its state before the menu hid it.
        private static CanvasGroup _inventoryGroup;
        /// <summary>
        /// _inventoryHidden is true only between HideInventoryVisuals and ShowInventoryVisuals, and
        /// the saved values mean something only then.
        /// </summary>
        private static bool _inventoryHidden;
        private static float _savedAlpha;
        private static bool _savedInteractable;
        private static bool _savedBlocksRaycasts;

        /// <summary>
        /// _closing blocks re-entry into Close while it asks the inventory to hide; _errorLogged
        /// limits Tick to logging its first error.
        /// </summary>
        private static bool _closing;
        private static bool _errorLogged;

        /// <summary>The main column's x position: right of the sidebar.</summary>
        private static float MainX => Pad + SideW + 12f;
        /// <summary>
        /// With the constants: MainX = 20 + 210 + 12 = 242 and DetailX = 1180 - 20 - 270 = 890, so
        /// MainW = 890 - 12 - 242 = 636.
        /// </summary>
        private static float MainW => DetailX - 12f - MainX;
        /// <summary>The details panel's x position, against the window's right edge.</summary>
        private static float DetailX => W - Pad - DetailW;

        /// <summary>True while the menu is on screen.</summary>
        internal static bool IsOpen => _window != null && _window.activeSelf;

        /// <summary>True while the search field or the quantity field is being typed in.</summary>
        internal static bool IsTyping => IsOpen && ((_searchField != null && _searchField.isFocused) || (_qtyField != null && _qtyField.isFocused));

        /// <summary>The options currently chosen in the details panel, for <see cref="CreativeActions"/>.</summary>
        internal static ActionOptions CurrentOptions(CatalogEntry entry)
        {
            // Quality and variant are clamped to the entry's range when read, so values kept from
            // a previously selected entry never reach CreativeActions: _quality 3 on an entry with
            // MaxQuality 2 gives 2, and with no entry the defaults 1 and 0 are used.
            return new ActionOptions
            {
                Quantity = _quantity,
                UseMaxStack = _useMax,
                Quality = entry != null ? Mathf.Clamp(_quality, 1, entry.MaxQuality) : 1,
                Variant = entry != null ? Mathf.Clamp(_variant, 0, entry.Variants - 1) : 0,
                Level = _level,
                Tamed = _tamed
            };
        }

        /// <summary>Call when the inventory is rebuilt: all references to the old UI are stale.</summary>
        internal static void OnInventoryAwake()
        {
            // Only references are dropped; the objects themselves are not destroyed here. Filter,
            // selection and option fields are kept, so the next Build restores the same tab,
            // source and search.
            _window = null;
            _grid = null;
            _inventoryGroup = null;
            // The old inventory's canvas group no longer applies, so its saved state is discarded
            // rather than restored.
            _inventoryHidden = false;
            _openPendingUntil = -1f;
            // -1 guarantees that the next Open refilters into the new grid.
            _shownVersion = -1;
            _hovered = null;
            DraggedEntry = null;
            _clearConfirmUntil = -1f;
            Filtered.Clear();
            Slots.Clear();
            TabButtons.Clear();
            SourceButtons.Clear();
        }

        /// <summary>The Hammer's TAB handler opens the menu instead of InventoryGui.</summary>
        internal static bool RequestOpenFromHammer()
        {
            // false tells the caller the request was not handled, leaving the game's own TAB
            // behaviour in place.
            if (InventoryGui.instance == null)
            {
                return false;
            }

            // The menu is not allowed here: never open it, and say why.
            Access.Denial denial = Access.Check();
            if (denial != Access.Denial.None)
            {
                if (Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, Access.DenialMessage(denial));
                }

                // Handled (so the game's TAB toggle backs off and leaves everything closed): say no.
                return true;
            }

            // Inventory already shown: open straight away over it.
            if (InventoryGui.IsVisible())
            {
                Open();
            }
            else
            {
                // Open the inventory first, then the menu once the inventory is visible (see Tick).
                // The inventory's visuals stay hidden meanwhile, under the menu to come.
                _openPendingUntil = Time.unscaledTime + 1f;
                // Hiding before Show means the inventory never appears on its own; OnInventoryShow
                // sees the pending deadline and leaves the visuals hidden.
                HideInventoryVisuals();
                InventoryGui.instance.Show(null, 1);
            }

            return true;
        }

        /// <summary>Periodic update: pending open, automatic close and keyboard shortcuts.</summary>
        internal static void Tick()
        {
            try
            {
                // Both are read once per tick so every check below sees the same state.
                bool allowed = Access.MenuAllowed;
                bool invVisible = InventoryGui.IsVisible();

                // Pending open: finish it as soon as the inventory is visible, or give up after
                // the one-second deadline and give the inventory its visuals back.
                if (_openPendingUntil > 0f)
                {
                    if (invVisible)
                    {
                        _openPendingUntil = -1f;
                        Open();
                    }
                    else if (Time.unscaledTime > _openPendingUntil)
                    {
                        _openPendingUntil = -1f;
                        ShowInventoryVisuals();
                    }
                }

                // Everything below only concerns an open menu.
                if (!IsOpen)
                {
                    return;
                }

                // The game can always close the inventory (InventoryGui.Update toggles it on
                // ToggleMenu/Inventory, which also includes pressing TAB again).
                if (!allowed || (!invVisible && _openPendingUntil < 0f))
                {
                    // With hideInventory, Close also closes the inventory when it is still visible
                    // and its visuals were hidden by the menu.
                    Close(hideInventory: true);
                    return;
                }

                // While a field is being typed in, Escape closes the menu.
                if (IsTyping && ZInput.GetKeyDown(KeyCode.Escape, false))
                {
                    Close(hideInventory: true);
                    return;
                }

                // Number keys assign the hovered item to the hotbar.
                if (!IsTyping && _hovered != null)
                {
                    // KeyCode.Alpha1 + i covers keys 1 to 8, matching hotbar slots 0 to 7; the
                    // shortcut is skipped while typing so digits typed in the quantity or search
                    // field are not taken as assignments.
                    for (int i = 0; i < 8; i++)
                    {
                        if (ZInput.GetKeyDown(KeyCode.Alpha1 + i, false))
                        {
                            AssignHotbar(i, _hovered);
                        }
                    }
                }

                // Once the three-second confirmation window passes without a second click, the
                // clear button reverts to its normal label.
                if (_clearConfirmUntil > 0f && Time.unscaledTime > _clearConfirmUntil)
                {
                    ResetClearButton();
                }
            }
            catch (Exception e)
            {
                // Only the first exception is logged, so an error that repeats every tick does not
                // flood the log; later ones are caught without a message.
                if (!_errorLogged)
                {
                    _errorLogged = true;
                    CreativeMenuPlugin.Log.LogError("Erreur du menu créatif : " + e);
                }
            }
        }

        // ---- opening / closing -------------------------------------------------------------------

        private static void Open()
        {
            // Open re-checks access and inventory visibility itself, so every caller gets the same
            // guard.
            if (!Access.MenuAllowed || !InventoryGui.IsVisible())
            {
                return;
            }

            // The window is built once and reused; it is rebuilt only after OnInventoryAwake drops
            // it or after a failed build.
            if (_window == null)
            {
                try
                {
                    Build();
                }
                catch (Exception e)
                {
                    CreativeMenuPlugin.Log.LogError("Construction du menu créatif impossible : " + e);

                    // A partially built menu from this failed attempt must not survive to the next
                    // Tick; drop it, show the base menu again, and try to build afresh next time
                    // rather than leaving the player stuck in an empty window.
                    if (_window != null)
                    {
                        UnityEngine.Object.Destroy(_window);
                    }

                    _window = null;
                    ShowInventoryVisuals();
                    return;
                }
            }

            _window.SetActive(true);
            // Last sibling draws the window above everything else under the root canvas.
            _window.transform.SetAsLastSibling();
            // Refitted on each open so a changed resolution or WindowScale setting takes effect.
            FitToScreen();

            // The base inventory stays open underneath, but its visuals are hidden behind the menu.
            HideInventoryVisuals();

            // Mods can register prefabs at any time: rebuild whenever the catalogue changed since we
            // last showed it.
            List<CatalogEntry> all = CreativeCatalog.GetAll();
            // Filtered.Count == 0 also forces a refilter, so an empty result from an earlier pass
            // is tried again. ApplyFilter with keepScroll, then the explicit ScrollY assignment,
            // restore the position saved by Close.
            if (_shownVersion != CreativeCatalog.Version || Filtered.Count == 0)
            {
                _shownVersion = CreativeCatalog.Version;
                ApplyFilter(keepScroll: true);
                _grid.ScrollY = _scrollY;
            }
            else
            {
                // Same catalogue: the rows stay and only their state, such as favourites and
                // selection, is redrawn.
                _grid.Refresh();
            }

            RefreshDetails();
            RefreshHotbar();
            // Focusing the search field lets the player type at once.
            _searchField.ActivateInputField();

            // When the catalogue itself has no entries, the footer says so in place of the usual
            // hint.
            if (all.Count == 0)
            {
                _footer.text = Lang.Get("empty_results");
            }
        }

        /// <summary>Close the menu; by default put the inventory back as it was.</summary>
        internal static void Close(bool hideInventory = true)
        {
            // Nothing built yet means nothing to close.
            if (_window == null)
            {
                return;
            }

            if (_grid != null)
            {
                // Scroll position is kept in a static field so the next Open can restore it.
                _scrollY = _grid.ScrollY;
            }

            if (_searchField != null)
            {
                _searchField.DeactivateInputField();
            }

            if (_qtyField != null)
            {
                _qtyField.DeactivateInputField();
            }

            // The search and quantity fields may have the EventSystem selected: with the inventory
            // visible again the game acts on keyboard input EventSystem-wide unless the selection is
            // released.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            // A drag in progress is cancelled so its ghost and DraggedEntry do not outlive the
            // window.
            EndDrag();

            if (_window.activeSelf)
            {
                _window.SetActive(false);
            }

            // Our patch of InventoryGui.Hide calls back into Close: guard against re-entering it.
            if (hideInventory && _inventoryHidden && !_closing && InventoryGui.IsVisible())
            {
                // The inventory is closed only when the menu is the one that hid its visuals; with
                // hideInventory false, or when the visuals were never hidden, it stays open. The
                // flag stays set during Hide and is cleared in finally even if Hide throws, so a
                // later Close is never blocked.
                _closing = true;
                try
                {
                    InventoryGui.instance.Hide();
                }
                finally
                {
                    _closing = false;
                }
            }
        }

        /// <summary>
        /// Called from the patched InventoryGui.Show: unless the menu is about to open over it, the
        /// inventory is shown as usual.
        /// </summary>
        internal static void OnInventoryShow()
        {
            // A negative deadline means no open is pending, so the inventory is shown normally;
            // during a pending open its visuals stay hidden for the menu.
            if (_openPendingUntil < 0f)
            {
                ShowInventoryVisuals();
            }
        }

        private static void HideInventoryVisuals()
        {
            // The _inventoryHidden guard keeps a second call from saving the already zeroed values
            // over the real ones, which ShowInventoryVisuals would then restore.
            if (_inventoryHidden || InventoryGui.instance == null || InventoryGui.instance.m_inventoryRoot == null)
            {
                return;
            }

            GameObject inventoryRoot = InventoryGui.instance.m_inventoryRoot.gameObject;
            // A CanvasGroup is added when missing so alpha, interaction and raycasts can be
            // switched off without deactivating the inventory, which stays open underneath.
            _inventoryGroup = inventoryRoot.GetComponent<CanvasGroup>();
            if (_inventoryGroup == null)
            {
                _inventoryGroup = inventoryRoot.AddComponent<CanvasGroup>();
            }

            _savedAlpha = _inventoryGroup.alpha;
            _savedInteractable = _inventoryGroup.interactable;
            _savedBlocksRaycasts = _inventoryGroup.blocksRaycasts;

            // Alpha 0 hides it, and turning off interactable and blocksRaycasts keeps its controls
            // from reacting to the pointer.
            _inventoryGroup.alpha = 0f;
            _inventoryGroup.interactable = false;
            _inventoryGroup.blocksRaycasts = false;
            _inventoryHidden = true;
        }

        private static void ShowInventoryVisuals()
        {
            if (!_inventoryHidden)
            {
                return;
            }

            // The flag is cleared before the null check so a destroyed group cannot leave the
            // state stuck as hidden.
            _inventoryHidden = false;
            if (_inventoryGroup == null)
            {
                return;
            }

            _inventoryGroup.alpha = _savedAlpha;
            _inventoryGroup.interactable = _savedInteractable;
            _inventoryGroup.blocksRaycasts = _savedBlocksRaycasts;
        }

        /// <summary>Scale the window by the configured factor, shrunk further if the screen is too small.</summary>
        private static void FitToScreen()
        {
            RectTransform parent = _windowRect.parent as RectTransform;
            // The configured factor is held within 0.5..2, then capped so the window fills at most
            // 96% of the parent's width and 94% of its height. For a 1280×720 parent at factor 1:
            // 1228.8 / 1180 ≈ 1.04 and 676.8 / 720 = 0.94, so the scale is 0.94.
            float scale = Mathf.Clamp(CreativeMenuPlugin.WindowScale.Value, 0.5f, 2f);
            if (parent != null && parent.rect.width > 0f && parent.rect.height > 0f)
            {
                scale = Mathf.Min(scale, parent.rect.width * 0.96f / W, parent.rect.height * 0.94f / H);
            }

            _windowRect.localScale = Vector3.one * scale;
        }

        // ---- building ----------------------------------------------------------------------------

        private static void Build()
        {
            InventoryGui gui = InventoryGui.instance;
            Canvas canvas = gui.GetComponentInParent<Canvas>();
            // Parenting to the root canvas keeps the window outside the inventory root, whose
            // CanvasGroup HideInventoryVisuals fades out.
            Transform parent = canvas != null ? canvas.rootCanvas.transform : gui.transform;

            _window = new GameObject("CreativeMenuWindow", typeof(RectTransform), typeof(Image));
            // Kept inactive while it is built; Open activates it.
            _window.SetActive(false);
            _windowRect = _window.GetComponent<RectTransform>();
            _windowRect.SetParent(parent, false);
            // Centre anchors and pivot put the window in the middle of its parent and make
            // localScale shrink it about its centre.
            _windowRect.anchorMin = _windowRect.anchorMax = _windowRect.pivot = new Vector2(0.5f, 0.5f);
            _windowRect.sizeDelta = new Vector2(W, H);
            _windowRect.anchoredPosition = Vector2.zero;
            UiKit.StylePanel(_window.GetComponent<Image>());

            CanvasGroup group = _window.AddComponent<CanvasGroup>();
            // ignoreParentGroups makes the window's own alpha and interaction settings win over
            // any CanvasGroup above it.
            group.ignoreParentGroups = true;
            group.alpha = 1f;
            group.interactable = true;
            group.blocksRaycasts = true;

            Transform root = _window.transform;
            UiKit.NewText("Title", root, new Vector2(0f, 12f), new Vector2(W, 40f), Lang.Get("menu_title"), 30f, UiKit.Gold, TextAlignmentOptions.Center, false, UiKit.TitleFont);
            // Close button: 1116 + 44 = 1160 = W - Pad, flush with the right margin.
            UiKit.NewButton("Close", root, new Vector2(1116f, 14f), new Vector2(44f, 36f), "X", 20f).onClick.AddListener(() =>
            {
                UiKit.PlayClick();
                Close(true);
            });

            // Each builder fills the static references used later; the three calls at the end need
            // TabButtons, SourceButtons and _searchField to exist.
            BuildSidebar(root);
            BuildToolbar(root);
            BuildGrid(root);
            BuildDetails(root);
            BuildHotbarStrip(root);

            _footer = UiKit.NewText("Footer", root, new Vector2(Pad, FooterTop), new Vector2(W - Pad * 2f, 28f), Lang.Get("hint"), 15f, UiKit.TextDim, TextAlignmentOptions.Center, false, null);

            _dragGhost = UiKit.NewImage("DragGhost", root, Vector2.zero, new Vector2(56f, 56f), new Color(1f, 1f, 1f, 0.85f));
            _dragGhost.preserveAspect = true;
            _dragGhost.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            _dragGhost.gameObject.SetActive(false);

            // apply is false here: the buttons are only highlighted, and Open runs the filter once
            // the window is shown. SetTextWithoutNotify restores the kept search without firing
            // onValueChanged.
            SelectTab(_tab, false);
            SelectSource(_source, false);
            _searchField.SetTextWithoutNotify(_search);
        }

        private static void BuildSidebar(Transform root)
        {
            // Display order of the sidebar; the gap added from the fourth tab on separates
            // Favorites, Recents and All from the item categories.
            Category[] tabs =
            {
                Category.Favorites, Category.Recents, Category.All, Category.WeaponsTools, Category.Armor,
                Category.Consumables, Category.Materials, Category.Pieces, Category.Creatures, Category.Bosses,
                Category.Dlc
            };

            for (int i = 0; i < tabs.Length; i++)
            {
                Category tab = tabs[i];
                float y = BodyTop + i * TabStep;
                // Tab i sits at 64 + 40·i, plus 8 from the fourth on: Favorites at 64, All at 144,
                // WeaponsTools at 192 and Dlc (i = 10) at 472.
                if (i >= 3)
                {
                    y += 8f;
                }

                Button button = UiKit.NewButton("Tab" + tab, root, new Vector2(Pad, y), new Vector2(SideW, 36f), TabLabel(tab), 17f);
                // tab is a fresh local per iteration, so each lambda captures its own category
                // rather than a shared loop variable.
                button.onClick.AddListener(() =>
                {
                    UiKit.PlayClick();
                    SelectTab(tab, true);
                });
                TabButtons[tab] = button;
            }

            // With 11 tabs: 64 + 440 + 16 = 520 for the label, and the source buttons sit 24 below
            // it at 544.
            float sourceTop = BodyTop + tabs.Length * TabStep + 16f;
            UiKit.NewText("SourceLabel", root, new Vector2(Pad, sourceTop), new Vector2(SideW, 22f), Lang.Get("source_label"), 15f, UiKit.Gold, TextAlignmentOptions.MidlineLeft, false, null);

            SourceFilter[] sources = { SourceFilter.All, SourceFilter.Vanilla, SourceFilter.Mods };
            string[] labels = { Lang.Get("source_all"), Lang.Get("source_vanilla"), Lang.Get("source_mods") };
            // Three buttons share the sidebar width with 4-unit gaps: (210 - 8) / 3 ≈ 67.3 each,
            // at x 20, ≈ 91.3 and ≈ 162.7.
            float width = (SideW - 8f) / 3f;
            for (int i = 0; i < sources.Length; i++)
            {
                SourceFilter source = sources[i];
                Button button = UiKit.NewButton("Source" + source, root, new Vector2(Pad + i * (width + 4f), sourceTop + 24f), new Vector2(width, 32f), labels[i], 14f);
                button.onClick.AddListener(() =>
                {
                    UiKit.PlayClick();
                    SelectSource(source, true);
                });
                SourceButtons[source] = button;
            }

            // Fixed at y 610, level with the hotbar band and below the source buttons.
            _clearButton = UiKit.NewButton("ClearInventory", root, new Vector2(Pad, 610f), new Vector2(SideW, 40f), Lang.Get("clear_inventory"), 15f);
            // Its handler implements the two-click confirmation; see OnClearInventory.
            _clearButton.onClick.AddListener(OnClearInventory);
        }

        private static void BuildToolbar(Transform root)
        {
            float counterWidth = 150f;
            // Search field width: 636 - 150 - 10 = 476, leaving a 10-unit gap before the 150-wide
            // counter at x 728.
            _searchField = UiKit.NewInputField("Search", root, new Vector2(MainX, BodyTop), new Vector2(MainW - counterWidth - 10f, 40f), Lang.Get("search_placeholder"), TMP_InputField.ContentType.Standard, 18f);
            _searchField.onValueChanged.AddListener(value =>
            {
                // Every keystroke stores the text and refilters the grid at once.
                _search = value;
                ApplyFilter(false);
            });
            _searchField.onSubmit.AddListener(_ =>
            {
                // Enter picks the grid's first entry, selects it and runs the primary action, so
                // typing a name and pressing Enter acts immediately; with no results it does
                // nothing.
                CatalogEntry first = _grid.First;
                if (first == null)
                {
                    return;
                }

                Select(first);
                RunPrimary();
            });

            _counter = UiKit.NewText("Counter", root, new Vector2(MainX + MainW - counterWidth, BodyTop), new Vector2(counterWidth, 40f), string.Empty, 16f, UiKit.TextDim, TextAlignmentOptions.MidlineRight, false, null);
        }

        private static void BuildGrid(Transform root)
        {
            float scrollbarWidth = 22f;
            // Grid width 636 - 22 - 6 = 608 and height 584 - 114 = 470; the scrollbar follows
            // after a 6-unit gap at x 856.
            float width = MainW - scrollbarWidth - 6f;
            float height = GridBottom - GridTop;

            RectTransform frame = UiKit.NewFrame("GridFrame", root, new Vector2(MainX, GridTop), new Vector2(width, height), new Color(0.03f, 0.025f, 0.02f, 0.85f));
            Scrollbar scrollbar = UiKit.NewScrollbar(root, new Vector2(MainX + width + 6f, GridTop), new Vector2(scrollbarWidth, height));

            // The grid reports clicks, hovers and drags back through these callbacks, and asks
            // IsSelected to mark the cell whose prefab name matches the current selection.
            _grid = new CreativeGrid(frame, frame.sizeDelta, scrollbar);
            _grid.Clicked = OnCellClicked;
            _grid.Hovered = OnCellHovered;
            _grid.Dragged = OnCellDragged;
            _grid.IsSelected = entry => entry.PrefabName == _selectedPrefab;
        }

        private static void BuildDetails(Transform root)
        {
            // The panel runs from BodyTop to GridBottom, 584 - 64 = 520 high, so the primary
            // button sits at 520 - 92 = 428 and the secondary row at 520 - 46 = 474.
            float height = GridBottom - BodyTop;
            RectTransform panel = UiKit.NewFrame("Details", root, new Vector2(DetailX, BodyTop), new Vector2(DetailW, height), new Color(0.04f, 0.03f, 0.02f, 0.88f));
            float width = 267f;

            // The placeholder text and the Content root are never shown together; RefreshDetails
            // shows one or the other depending on whether anything is selected.
            _detailEmpty = UiKit.NewText("Empty", panel, new Vector2(16f, 0f), new Vector2(width - 32f, height), Lang.Get("details_empty"), 16f, UiKit.TextDim, TextAlignmentOptions.Center, true, null);
            _detailRoot = UiKit.NewRect("Content", panel, Vector2.zero, new Vector2(width, height)).gameObject;
            Transform content = _detailRoot.transform;

            Sprite slotSprite;
            Image.Type slotType;
            UiKit.GetSlotStyle(out slotSprite, out slotType);

            // The 84-unit icon slot is centred: (267 - 84) / 2 = 91.5.
            Image iconSlot = UiKit.NewImage("IconSlot", content, new Vector2((width - 84f) / 2f, 12f), new Vector2(84f, 84f), UiKit.SlotTint);
            if (slotSprite != null)
            {
                iconSlot.sprite = slotSprite;
                iconSlot.type = slotType;
            }

            _detailIcon = UiKit.NewImage("Icon", iconSlot.transform, new Vector2(8f, 8f), new Vector2(68f, 68f), Color.white);
            _detailIcon.preserveAspect = true;
            // The '?' text stands in when an entry has no icon.
            _detailFallback = UiKit.NewText("Fallback", iconSlot.transform, Vector2.zero, new Vector2(84f, 84f), "?", 38f, UiKit.Gold, TextAlignmentOptions.Center, false, null);

            _favoriteButton = UiKit.NewButton("Favorite", content, new Vector2(width - 48f, 12f), new Vector2(38f, 36f), string.Empty, 12f);
            _detailFavorite = UiKit.NewDiamond(_favoriteButton.transform, new Vector2(19f, 18f), 13f, UiKit.Gold);
            // On the Favorites tab a toggle can remove the entry from the list, so the filter is
            // rerun keeping the scroll; elsewhere a redraw is enough to update the mark.
            _favoriteButton.onClick.AddListener(() =>
            {
                CatalogEntry selected = Selected;
                if (selected == null)
                {
                    return;
                }

                UiKit.PlayClick();
                UserData.ToggleFavorite(selected.PrefabName);
                if (_tab == Category.Favorites)
                {
                    ApplyFilter(true);
                }
                else
                {
                    _grid.Refresh();
                }

                RefreshDetails();
            });

            _detailName = UiKit.NewText("Name", content, new Vector2(10f, 102f), new Vector2(width - 20f, 30f), string.Empty, 21f, UiKit.Gold, TextAlignmentOptions.Center, false, null);
            _detailInfo = UiKit.NewText("Info", content, new Vector2(10f, 132f), new Vector2(width - 20f, 48f), string.Empty, 13f, UiKit.TextDim, TextAlignmentOptions.Top, true, null);
            _detailDesc = UiKit.NewText("Desc", content, new Vector2(12f, 182f), new Vector2(width - 24f, 64f), string.Empty, 14f, UiKit.TextColor, TextAlignmentOptions.TopLeft, true, null);

            // Option rows start at y 254 and step by 36: quantity 254, quality 290, variant 326,
            // level 362, tamed 398.
            float rowY = 254f;
            _rowQuantity = Row(content, "RowQuantity", rowY, Lang.Get("quantity"));
            Button minus = UiKit.NewButton("Minus", _rowQuantity.transform, new Vector2(92f, 0f), new Vector2(28f, 30f), "-", 18f);
            _qtyField = UiKit.NewInputField("Qty", _rowQuantity.transform, new Vector2(122f, 0f), new Vector2(54f, 30f), "1", TMP_InputField.ContentType.IntegerNumber, 16f);
            // Four characters cap typed input at 9999, the same bound the handlers clamp to.
            _qtyField.characterLimit = 4;
            Button plus = UiKit.NewButton("Plus", _rowQuantity.transform, new Vector2(178f, 0f), new Vector2(28f, 30f), "+", 18f);
            _maxButton = UiKit.NewButton("Max", _rowQuantity.transform, new Vector2(208f, 0f), new Vector2(width - 216f, 30f), Lang.Get("max"), 14f);

            // StepQuantity picks the next rung of QuantitySteps; SetQuantity clamps it, turns max
            // stack off and rewrites the field.
            minus.onClick.AddListener(() => SetQuantity(StepQuantity(-1)));
            plus.onClick.AddListener(() => SetQuantity(StepQuantity(1)));
            _maxButton.onClick.AddListener(() =>
            {
                UiKit.PlayClick();
                // Max stack is a toggle kept apart from the number; CurrentOptions passes it as
                // UseMaxStack alongside the typed quantity.
                _useMax = !_useMax;
                RefreshOptions();
            });
            _qtyField.onValueChanged.AddListener(value =>
            {
                // Text that does not parse, such as an empty field while typing, leaves _quantity
                // unchanged; a parsed value is clamped to 1..9999 and turns max stack off.
                // onEndEdit then lets RefreshOptions rewrite the field from _quantity.
                int parsed;
                if (int.TryParse(value, out parsed))
                {
                    _quantity = Mathf.Clamp(parsed, 1, 9999);
                    _useMax = false;
                    RefreshMaxButton();
                }
            });
            _qtyField.onEndEdit.AddListener(_ => RefreshOptions());

            rowY += 36f;
            _rowQuality = Row(content, "RowQuality", rowY, Lang.Get("quality"));
            // Quality and variant only get lower bounds here; RefreshOptions clamps the upper
            // bound to the selected entry right after each step.
            _qualityValue = Stepper(_rowQuality.transform, dir => _quality = Mathf.Max(1, _quality + dir));

            rowY += 36f;
            _rowVariant = Row(content, "RowVariant", rowY, Lang.Get("variant"));
            _variantValue = Stepper(_rowVariant.transform, dir => _variant = Mathf.Max(0, _variant + dir));

            rowY += 36f;
            _rowLevel = Row(content, "RowLevel", rowY, Lang.Get("level"));
            // Level is clamped to 1..7 and shown as stars, one fewer than the level.
            _levelValue = Stepper(_rowLevel.transform, dir => _level = Mathf.Clamp(_level + dir, 1, 7));

            rowY += 36f;
            _rowTamed = Row(content, "RowTamed", rowY, Lang.Get("tamed"));
            _tamedButton = UiKit.NewButton("Tamed", _rowTamed.transform, new Vector2(92f, 0f), new Vector2(width - 100f, 30f), string.Empty, 14f);
            _tamedButton.onClick.AddListener(() =>
            {
                UiKit.PlayClick();
                _tamed = !_tamed;
                RefreshOptions();
            });

            // Primary and secondary positions come from the panel height; the tertiary button
            // starts on the secondary row, and LayoutBottomButtons rearranges the two whenever the
            // options refresh.
            _primaryButton = UiKit.NewButton("Primary", content, new Vector2(10f, height - 92f), new Vector2(width - 20f, 42f), string.Empty, 19f);
            _primaryButton.onClick.AddListener(RunPrimary);
            _secondaryButton = UiKit.NewButton("Secondary", content, new Vector2(10f, height - 46f), new Vector2(width - 20f, 34f), string.Empty, 15f);
            _secondaryButton.onClick.AddListener(RunSecondary);
            _tertiaryButton = UiKit.NewButton("Tertiary", content, new Vector2(10f, height - 46f), new Vector2(width - 20f, 34f), string.Empty, 15f);
            _tertiaryButton.onClick.AddListener(RunTertiary);
        }

        private static CanvasGroup Row(Transform parent, string name, float y, string label)
        {
            // Each row is 251 wide from x 8, with its label in the first 86 units and its controls
            // from x 92.
            RectTransform row = UiKit.NewRect(name, parent, new Vector2(8f, y), new Vector2(251f, 30f));
            UiKit.NewText("Label", row, new Vector2(4f, 0f), new Vector2(86f, 30f), label, 15f, UiKit.TextColor, TextAlignmentOptions.MidlineLeft, false, null);
            return row.gameObject.AddComponent<CanvasGroup>();
        }

        /// <summary>
        /// - and + call change(-1) and change(+1), then RefreshOptions clamps and redisplays the
        /// value in the returned text.
        /// </summary>
        private static TextMeshProUGUI Stepper(Transform row, Action<int> change)
        {
            Button minus = UiKit.NewButton("Minus", row, new Vector2(92f, 0f), new Vector2(34f, 30f), "-", 18f);
            TextMeshProUGUI value = UiKit.NewText("Value", row, new Vector2(128f, 0f), new Vector2(64f, 30f), "1", 17f, UiKit.Gold, TextAlignmentOptions.Center, false, null);
            Button plus = UiKit.NewButton("Plus", row, new Vector2(194f, 0f), new Vector2(34f, 30f), "+", 18f);

            minus.onClick.AddListener(() =>
            {
                UiKit.PlayClick();
                change(-1);
                RefreshOptions();
            });
            plus.onClick.AddListener(() =>
            {
                UiKit.PlayClick();
                change(1);
                RefreshOptions();
            });
            return value;
        }

        private static void BuildHotbarStrip(Transform root)
        {
            // The label and help text take the 170 units to the left of the slots.
            UiKit.NewText("HotbarLabel", root, new Vector2(MainX, 600f), new Vector2(160f, 26f), Lang.Get("hotbar_label"), 16f, UiKit.Gold, TextAlignmentOptions.MidlineLeft, false, null);
            UiKit.NewText("HotbarHelp", root, new Vector2(MainX, 624f), new Vector2(164f, 46f), Lang.Get("hotbar_help"), 12f, UiKit.TextDim, TextAlignmentOptions.TopLeft, true, null);

            Sprite slotSprite;
            Image.Type slotType;
            UiKit.GetSlotStyle(out slotSprite, out slotType);

            float size = 60f;
            float gap = 9f;
            // Eight 60-unit slots with 9-unit gaps start at x 242 + 170 = 412: slot i sits at 412
            // + 69·i, so slot 8 spans 895 to 955.
            float left = MainX + 170f;
            for (int i = 0; i < 8; i++)
            {
                RectTransform rect = UiKit.NewRect("Slot" + (i + 1), root, new Vector2(left + i * (size + gap), 600f), new Vector2(size, size));
                Image background = rect.gameObject.AddComponent<Image>();
                if (slotSprite != null)
                {
                    background.sprite = slotSprite;
                    background.type = slotType;
                }

                background.color = new Color(0.55f, 0.45f, 0.32f, 1f);

                // The slot component keeps its index and image references; RefreshHotbar fills
                // them from UserData by that index.
                MenuHotbarSlot slot = rect.gameObject.AddComponent<MenuHotbarSlot>();
                slot.Index = i;
                slot.Background = background;
                slot.Icon = UiKit.NewImage("Icon", rect, new Vector2(7f, 7f), new Vector2(size - 14f, size - 14f), Color.white);
                slot.Icon.preserveAspect = true;
                slot.Label = UiKit.NewText("Name", rect, new Vector2(2f, 2f), new Vector2(size - 4f, size - 4f), string.Empty, 10f, UiKit.TextColor, TextAlignmentOptions.Center, true, null);
                UiKit.NewText("Number", rect, new Vector2(4f, size - 20f), new Vector2(20f, 18f), (i + 1).ToString(), 14f, UiKit.Gold, TextAlignmentOptions.BottomLeft, false, null).fontStyle = FontStyles.Bold;
                Slots.Add(slot);
            }
        }

        // ---- tabs and filtering ------------------------------------------------------------------

        private static string TabLabel(Category tab)
        {
            // Any category not listed, Dlc included, falls to the default label.
            switch (tab)
            {
                case Category.Favorites:
                    return Lang.Get("tab_favorites");
                case Category.Recents:
                    return Lang.Get("tab_recents");
                case Category.All:
                    return Lang.Get("tab_all");
                case Category.WeaponsTools:
                    return Lang.Get("tab_weapons");
                case Category.Armor:
                    return Lang.Get("tab_armor");
                case Category.Consumables:
                    return Lang.Get("tab_consumables");
                case Category.Materials:
                    return Lang.Get("tab_materials");
                case Category.Pieces:
                    return Lang.Get("tab_pieces");
                case Category.Creatures:
                    return Lang.Get("tab_creatures");
                case Category.Bosses:
                    return Lang.Get("tab_bosses");
                default:
                    return Lang.Get("tab_dlc");
            }
        }

        /// <summary>
        /// With apply false only the highlight changes, as Build needs before the grid has data.
        /// </summary>
        private static void SelectTab(Category tab, bool apply)
        {
            _tab = tab;
            foreach (KeyValuePair<Category, Button> pair in TabButtons)
            {
                UiKit.SetSelected(pair.Value, pair.Key == tab);
            }

            if (apply)
            {
                ApplyFilter(false);
            }
        }

        private static void SelectSource(SourceFilter source, bool apply)
        {
            _source = source;
            foreach (KeyValuePair<SourceFilter, Button> pair in SourceButtons)
            {
                UiKit.SetSelected(pair.Value, pair.Key == source);
            }

            if (apply)
            {
                ApplyFilter(false);
            }
        }

        /// <summary>
        /// Returns early before Build has created the grid. The query is trimmed and lower-cased
        /// once per pass.
        /// </summary>
        private static void ApplyFilter(bool keepScroll)
        {
            if (_grid == null)
            {
                return;
            }

            string query = (_search ?? string.Empty).Trim().ToLowerInvariant();
            Filtered.Clear();

            // Recents are walked in UserData's order, and prefabs no longer in the catalogue are
            // skipped.
            if (_tab == Category.Recents)
            {
                foreach (string prefab in UserData.Recents)
                {
                    CatalogEntry entry = CreativeCatalog.Find(prefab);
                    if (entry != null && Matches(entry, query))
                    {
                        Filtered.Add(entry);
                    }
                }
            }
            else
            {
                foreach (CatalogEntry entry in CreativeCatalog.GetAll())
                {
                    // Favorites keeps only favourited entries but, like All, ignores the category;
                    // the comparison below relies on Favorites, Recents and All coming no later
                    // than All in Category's order.
                    if (_tab == Category.Favorites && !UserData.IsFavorite(entry.PrefabName))
                    {
                        continue;
                    }

                    // Favorites, Recents and All span every category.
                    if (_tab > Category.All && entry.Category != _tab)
                    {
                        continue;
                    }

                    if (Matches(entry, query))
                    {
                        Filtered.Add(entry);
                    }
                }
            }

            // Favorites and Recents get their own empty message only when no search is typed; a
            // search that finds nothing uses the general one.
            string emptyText = _tab == Category.Favorites && query.Length == 0
                ? Lang.Get("empty_favorites")
                : _tab == Category.Recents && query.Length == 0
                    ? Lang.Get("empty_recents")
                    : Lang.Get("empty_results");

            _grid.SetData(Filtered, keepScroll, emptyText);
            // The counter shows the size of the filtered list.
            _counter.text = Filtered.Count + " " + Lang.Get("results");
        }

        private static bool Matches(CatalogEntry entry, string query)
        {
            // Source filter first: Vanilla keeps only vanilla entries, Mods only the others, All
            // keeps both.
            if (_source == SourceFilter.Vanilla && !entry.IsVanilla)
            {
                return false;
            }

            if (_source == SourceFilter.Mods && entry.IsVanilla)
            {
                return false;
            }

            // An empty query matches everything; otherwise string.Contains is an ordinal,
            // case-sensitive test, so a match needs SearchKey to hold the same lower-cased text as
            // the query.
            return query.Length == 0 || entry.SearchKey.Contains(query);
        }

        // ---- selection and actions ---------------------------------------------------------------

        private static CatalogEntry Selected => CreativeCatalog.Find(_selectedPrefab);

        private static void Select(CatalogEntry entry)
        {
            // Selected looks the name up each time, so it returns null once the prefab leaves the
            // catalogue, and RefreshDetails then shows the empty state.
            _selectedPrefab = entry != null ? entry.PrefabName : null;
            _grid.Refresh();
            RefreshDetails();
        }

        private static void OnCellClicked(CatalogEntry entry, PointerEventData e)
        {
            switch (e.button)
            {
                case PointerEventData.InputButton.Left:
                    UiKit.PlayClick();
                    Select(entry);
                    // clickCount of 2 or more makes a double click act: the first click already
                    // selected the entry, so RunPrimary uses it.
                    if (e.clickCount >= 2)
                    {
                        RunPrimary();
                    }

                    break;

                case PointerEventData.InputButton.Right:
                    // Quick action: a single one, whatever the quantity chosen.
                    UiKit.PlayClick();
                    Select(entry);
                    Run(entry, ActionOptionsQuick(entry));
                    break;

                case PointerEventData.InputButton.Middle:
                    UiKit.PlayClick();
                    // Middle click toggles the favourite, with the same refresh as the details
                    // panel's favourite button.
                    UserData.ToggleFavorite(entry.PrefabName);
                    if (_tab == Category.Favorites)
                    {
                        ApplyFilter(true);
                    }
                    else
                    {
                        _grid.Refresh();
                    }

                    RefreshDetails();
                    break;
            }
        }

        /// <summary>
        /// Copies the current options but forces one unit and no max stack, keeping quality,
        /// variant, level and tamed.
        /// </summary>
        private static ActionOptions ActionOptionsQuick(CatalogEntry entry)
        {
            ActionOptions options = CurrentOptions(entry);
            options.Quantity = 1;
            options.UseMaxStack = false;
            return options;
        }

        private static void RunPrimary()
        {
            CatalogEntry entry = Selected;
            if (entry != null)
            {
                Run(entry, CurrentOptions(entry));
            }
        }

        private static void RunSecondary()
        {
            CatalogEntry entry = Selected;
            // Only items have a secondary action: they go to the inventory when they have a world
            // prefab, otherwise they are placed as decoration, the same choice RefreshOptions uses
            // for the button's label.
            if (entry == null || entry.Kind != EntryKind.Item)
            {
                return;
            }

            ActionOptions options = CurrentOptions(entry);
            if (entry.WorldPrefab != null)
            {
                options.ToInventory = true;
            }
            else
            {
                options.PlaceAsDecor = true;
            }

            Run(entry, options);
        }

        private static void RunTertiary()
        {
            CatalogEntry entry = Selected;
            // The whole-set action needs an entry that belongs to a set; RefreshOptions shows the
            // button only for items without a world prefab.
            if (entry == null || !entry.HasSet)
            {
                return;
            }

            ActionOptions options = CurrentOptions(entry);
            options.WholeSet = true;
            Run(entry, options);
        }

        private static void Run(CatalogEntry entry, ActionOptions options)
        {
            UiKit.PlayClick();
            // A true result from CreativeActions.Activate closes the menu and the inventory;
            // otherwise the menu stays open, and the Recents tab refilters so its list is reread
            // from UserData.Recents.
            if (CreativeActions.Activate(entry, options))
            {
                Close(true);
                return;
            }

            if (_tab == Category.Recents)
            {
                ApplyFilter(true);
            }
        }

        private static void OnCellHovered(CatalogEntry entry)
        {
            // _hovered is stored even before the footer exists, so the number-key shortcut always
            // sees the current hover.
            _hovered = entry;
            if (_footer == null)
            {
                return;
            }

            if (entry == null)
            {
                _footer.text = Lang.Get("hint");
                return;
            }

            // The footer shows the display name, the prefab name and a favourite tag; a null hover
            // restores the hint.
            string favorite = UserData.IsFavorite(entry.PrefabName)
                ? "   <color=#ffbe62>(" + Lang.Get("favorite") + ")</color>"
                : string.Empty;
            _footer.text = "<color=#ffbe62>" + entry.DisplayName + "</color>   <color=#9a9a9a>" + entry.PrefabName + "</color>" + favorite;
        }

        // ---- details panel -----------------------------------------------------------------------

        private static void RefreshDetails()
        {
            // Called after every selection change; RefreshOptions at the end updates the rows and
            // buttons for the entry's kind.
            CatalogEntry entry = Selected;
            _detailRoot.SetActive(entry != null);
            _detailEmpty.gameObject.SetActive(entry == null);
            if (entry == null)
            {
                return;
            }

            _detailIcon.sprite = entry.Icon;
            _detailIcon.enabled = entry.Icon != null;
            // Entries from a DLC that is not owned keep their icon, drawn at 40% opacity.
            _detailIcon.color = entry.DlcOwned ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            _detailFallback.enabled = entry.Icon == null;
            _detailName.text = entry.DisplayName;
            _detailFavorite.color = UserData.IsFavorite(entry.PrefabName) ? UiKit.Gold : new Color(0.4f, 0.33f, 0.22f, 1f);

            string info = TabLabel(entry.Category) + "  ·  " + (entry.IsVanilla ? Lang.Get("source_vanilla") : Lang.Get("source_mods"))
                + "\n<color=#7d7a72>" + entry.PrefabName + "</color>";
            // The owned or not-owned line is added only when the entry names a DLC.
            if (entry.Dlc.Length > 0)
            {
                info += "\n" + (entry.DlcOwned
                    ? "<color=#7fd36b>" + Lang.Get("dlc_owned") + "</color>"
                    : "<color=#e05a4f>" + Lang.Get("dlc_not_owned") + "</color>");
            }

            _detailInfo.text = info;
            _detailDesc.text = entry.Description;
            RefreshOptions();
        }

        private static void RefreshOptions()
        {
            // Returns early before Build or with nothing selected; otherwise only the rows that
            // apply to the entry's kind are enabled.
            CatalogEntry entry = Selected;
            if (entry == null || _detailRoot == null)
            {
                return;
            }

            bool isItem = entry.Kind == EntryKind.Item;
            bool isCreature = entry.Kind == EntryKind.Creature;

            SetRow(_rowQuantity, isItem || isCreature);
            SetRow(_rowQuality, isItem && entry.MaxQuality > 1);
            SetRow(_rowVariant, isItem && entry.Variants > 1);
            SetRow(_rowLevel, isCreature);
            SetRow(_rowTamed, isCreature);

            // Clamping here fits the kept values to the new entry: _quality 4 on an entry whose
            // MaxQuality is 1 becomes 1. The Max calls keep the range valid when MaxQuality or
            // Variants is 0.
            _quality = Mathf.Clamp(_quality, 1, Mathf.Max(1, entry.MaxQuality));
            _variant = Mathf.Clamp(_variant, 0, Mathf.Max(0, entry.Variants - 1));

            _qualityValue.text = isItem ? _quality + " / " + entry.MaxQuality : "-";
            // Variant is stored from 0 but shown from 1: _variant 0 of 3 reads "1 / 3".
            _variantValue.text = isItem ? (_variant + 1) + " / " + entry.Variants : "-";
            // Level 1 shows 0 stars, level 7 shows 6.
            _levelValue.text = string.Format(Lang.Get("stars_value"), _level - 1);
            UiKit.SetLabel(_tamedButton, _tamed ? Lang.Get("yes") : Lang.Get("no"), -1f);
            UiKit.SetSelected(_tamedButton, _tamed);

            // The field is not overwritten while focused, so typing is not interrupted.
            if (!_qtyField.isFocused)
            {
                _qtyField.SetTextWithoutNotify(_quantity.ToString());
            }

            RefreshMaxButton();

            string primaryLabel;
            // Hammer-placed entries read Place even when they are items; creatures read Spawn;
            // everything else reads Give.
            if (entry.PlacesWithHammer)
            {
                primaryLabel = Lang.Get("action_place");
            }
            else if (isCreature)
            {
                primaryLabel = Lang.Get("action_spawn");
            }
            else
            {
                primaryLabel = Lang.Get("action_give");
            }

            UiKit.SetLabel(_primaryButton, primaryLabel, -1f);

            bool showSecondary = isItem;
            bool showTertiary = isItem && entry.WorldPrefab == null && entry.HasSet;
            _secondaryButton.gameObject.SetActive(showSecondary);
            _tertiaryButton.gameObject.SetActive(showTertiary);

            if (showSecondary)
            {
                UiKit.SetLabel(_secondaryButton, entry.WorldPrefab != null ? Lang.Get("action_to_inventory") : Lang.Get("action_place_decor"), -1f);
            }

            if (showTertiary)
            {
                UiKit.SetLabel(_tertiaryButton, Lang.Get("action_give_set"), -1f);
            }

            LayoutBottomButtons(showTertiary);
        }

        /// <summary>The secondary button spans the panel alone, or shares the row with the tertiary one.</summary>
        private static void LayoutBottomButtons(bool two)
        {
            // Same width and y as BuildDetails: half = (247 - 6) / 2 = 120.5, so the tertiary
            // button starts at 16 + 120.5 = 136.5, 6 units past the secondary button's right edge
            // at 130.5.
            float width = 267f;
            float y = 474f;
            float full = width - 20f;
            float half = (full - 6f) / 2f;
            UiKit.Place((RectTransform)_secondaryButton.transform, new Vector2(10f, y), new Vector2(two ? half : full, 34f));
            UiKit.Place((RectTransform)_tertiaryButton.transform, new Vector2(16f + half, y), new Vector2(half, 34f));
        }

        private static void RefreshMaxButton()
        {
            UiKit.SetSelected(_maxButton, _useMax);
        }

        private static void SetRow(CanvasGroup row, bool enabled)
        {
            // A disabled row stays visible at 35% opacity and ignores the pointer.
            row.alpha = enabled ? 1f : 0.35f;
            row.interactable = enabled;
            row.blocksRaycasts = enabled;
        }

        /// <summary>
        /// Up returns the first step above the quantity, down the last step below it. For 7, up
        /// gives 10 and down gives 5; down from 1 gives 1, and up when no step is larger returns
        /// the top step, 999, or the quantity itself when it is higher.
        /// </summary>
        private static int StepQuantity(int direction)
        {
            int[] steps = QuantitySteps;
            if (direction > 0)
            {
                foreach (int step in steps)
                {
                    if (step > _quantity)
                    {
                        return step;
                    }
                }

                return Mathf.Max(steps[steps.Length - 1], _quantity);
            }

            for (int i = steps.Length - 1; i >= 0; i--)
            {
                if (steps[i] < _quantity)
                {
                    return steps[i];
                }
            }

            return 1;
        }

        private static void SetQuantity(int value)
        {
            UiKit.PlayClick();
            // Clamped to the same 1..9999 range as typed input; choosing a number always turns max
            // stack off.
            _quantity = Mathf.Clamp(value, 1, 9999);
            _useMax = false;
            _qtyField.SetTextWithoutNotify(_quantity.ToString());
            RefreshOptions();
        }

        // ---- clearing the inventory --------------------------------------------------------------

        /// <summary>The first click asks for confirmation for a few seconds, the second one clears.</summary>
        private static void OnClearInventory()
        {
            UiKit.PlayClick();
            // First click: arm the confirmation for three seconds and turn the label red. Tick
            // resets it when the deadline passes.
            if (_clearConfirmUntil < 0f)
            {
                _clearConfirmUntil = Time.unscaledTime + 3f;
                UiKit.SetLabel(_clearButton, "<color=#e05a4f>" + Lang.Get("clear_confirm") + "</color>", -1f);
                return;
            }

            // Second click within the window: reset the button, then clear, only when a local
            // player exists.
            ResetClearButton();
            if (Player.m_localPlayer != null)
            {
                CreativeActions.ClearInventory(Player.m_localPlayer);
            }
        }

        private static void ResetClearButton()
        {
            _clearConfirmUntil = -1f;
            if (_clearButton != null)
            {
                UiKit.SetLabel(_clearButton, Lang.Get("clear_inventory"), -1f);
            }
        }

        // ---- hotbar ------------------------------------------------------------------------------

        internal static void AssignHotbar(int slot, CatalogEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // Creatures cannot go on the hotbar, and the player is told why.
            if (entry.Kind == EntryKind.Creature)
            {
                if (Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, Lang.Get("hotbar_no_creatures"));
                }

                return;
            }

            UiKit.PlayClick();

            // An entry sits in one slot at most: move it rather than copy it.
            int current = UserData.HotbarNumberOf(entry.PrefabName);
            // HotbarNumberOf is 1-based with 0 for none, hence current - 1 for the slot index.
            // Reassigning to the same slot clears it and then sets it again.
            if (current > 0)
            {
                UserData.SetHotbar(current - 1, null);
            }

            UserData.SetHotbar(slot, entry.PrefabName);
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, string.Format(Lang.Get("hotbar_assigned"), entry.DisplayName, slot + 1));
            }
        }

        internal static void OnHotbarSlotClicked(int slot, PointerEventData e)
        {
            string prefab = UserData.GetHotbar(slot);
            // Right click empties the slot; any other button selects its entry, and a double click
            // also runs the primary action. A slot whose prefab is no longer in the catalogue does
            // nothing.
            if (e.button == PointerEventData.InputButton.Right)
            {
                UiKit.PlayClick();
                UserData.SetHotbar(slot, null);
                return;
            }

            CatalogEntry entry = CreativeCatalog.Find(prefab);
            if (entry != null)
            {
                UiKit.PlayClick();
                Select(entry);
                if (e.clickCount >= 2)
                {
                    RunPrimary();
                }
            }
        }

        internal static void RefreshHotbar()
        {
            // Null slots are skipped, since destroyed Unity components compare equal to null.
            foreach (MenuHotbarSlot slot in Slots)
            {
                if (slot == null)
                {
                    continue;
                }

                string prefab = UserData.GetHotbar(slot.Index);
                CatalogEntry entry = CreativeCatalog.Find(prefab);
                Sprite icon = entry != null ? entry.Icon : null;
                slot.Icon.sprite = icon;
                slot.Icon.enabled = icon != null;

                // Without an icon, the slot shows the entry's name instead.
                slot.Label.text = prefab != null && icon == null
                    ? (entry != null ? entry.DisplayName : prefab)
                    : string.Empty;
            }

            // The grid is redrawn only while the menu is open, so its cells reflect the hotbar
            // change.
            if (_grid != null && IsOpen)
            {
                _grid.Refresh();
            }
        }

        // ---- dragging ----------------------------------------------------------------------------

        private static void OnCellDragged(CatalogEntry entry, PointerEventData e, DragPhase phase)
        {
            switch (phase)
            {
                case DragPhase.Begin:
                    // Begin records the entry, shows the ghost above the window and places it at
                    // the pointer; an entry without an icon still activates the ghost object, with
                    // its image disabled.
                    DraggedEntry = entry;
                    _dragGhost.sprite = entry.Icon;
                    _dragGhost.enabled = entry.Icon != null;
                    _dragGhost.gameObject.SetActive(true);
                    _dragGhost.transform.SetAsLastSibling();
                    MoveGhost(e);
                    break;

                case DragPhase.Move:
                    // Moves are ignored once the drag has ended, for example by Close.
                    if (DraggedEntry != null)
                    {
                        MoveGhost(e);
                    }

                    break;

                case DragPhase.End:
                    EndDrag();
                    break;
            }
        }

        private static void MoveGhost(PointerEventData e)
        {
            Vector2 local;
            // The pointer is converted into the window's local space, centred on its pivot, then
            // shifted to an offset from the top-left corner: the window centre, local (0, 0),
            // becomes (590, -360).
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_windowRect, e.position, e.pressEventCamera, out local))
            {
                _dragGhost.rectTransform.anchoredPosition = new Vector2(local.x + W / 2f, local.y - H / 2f);
            }
        }

        private static void EndDrag()
        {
            // Also called from Close, which can run before Build has created the ghost, hence the
            // null check.
            DraggedEntry = null;
            if (_dragGhost != null)
            {
                _dragGhost.gameObject.SetActive(false);
            }
        }
    }

}
