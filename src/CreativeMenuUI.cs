/*
 * Builds and drives an in-game creative menu that sits over the inventory screen, keeping all of
 * its state in static fields. A hammer-key request or Tick opens it only while InventoryGui is
 * visible. Open builds the window once, hides the inventory's visuals and refreshes the grid, the
 * detail panel and the hotbar strip. Tab, source and search changes run ApplyFilter, which hands
 * the filtered entries to the grid. Clicks select an entry by prefab name, RefreshDetails and
 * RefreshOptions mirror that selection, and every action passes CurrentOptions to
 * CreativeActions.Activate. OnInventoryAwake must run whenever the game rebuilds its InventoryGui,
 * because every cached UI reference points into the old tree, while filters, scroll position and
 * options survive.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>Origin filter of the grid: everything, the game's own entries, or other mods'.</summary>
    internal enum SourceFilter { All, Vanilla, Mods }

    /// <summary>
    /// The creative menu, built from nothing but Unity UI primitives.
    ///
    /// It opens on top of the inventory screen and hides the inventory's visuals while it
    /// is up. It offers a searchable catalog grid, a detail panel with spawn options and a
    /// hotbar strip that catalog entries can be dragged onto.
    /// </summary>
    internal static class CreativeMenuUI
    {
        // === LAYOUT ===============================================================
        // The window keeps the game's parchment frame and sits in a fixed virtual area.
        // Text comes out of TextMeshPro at its layout size, so a fixed layout stays sharp
        // at every resolution. If the screen is smaller than the panel, FitToScreen
        // shrinks it once as a whole.
        private const float W = 1180f;
        /// <summary>
        /// W and H are the window's layout size, given to sizeDelta in Build; FitToScreen divides
        /// the parent's size by them, and MoveGhost shifts by half of each.
        /// </summary>
        private const float H = 720f;

        // Left column: categories and sources.
        private const float Pad = 20f;
        /// <summary>
        /// Top edge of the body: the page tabs in the header occupy y 12 to 54, so the category
        /// tabs, the search bar and the detail panel all start at 64.
        /// </summary>
        private const float BodyTop = 64f;
        /// <summary>
        /// Sidebar width shared by the category tabs, the three source buttons and the clear
        /// button.
        /// </summary>
        private const float SideW = 210f;
        /// <summary>
        /// Vertical pitch of the category tabs: a 33-high button plus a 4 px gap.
        /// </summary>
        private const float TabStep = 37f;

        // Centre column: search bar, grid, hotbar strip.
        private static float MainX => 242f;
        /// <summary>
        /// The detail panel is pinned to the right padding and the centre column ends 12 units
        /// before it, so changing DetailW moves both.
        /// </summary>
        private static float DetailX => W - Pad - DetailW; // 890
        private static float MainW => DetailX - 12f - MainX; // 636
        private const float GridTop = BodyTop + 50f; // search bar, 40 high, 10 below the tabs
        /// <summary>
        /// The grid and the detail panel both end here, so the detail panel is 584 - 64 = 520 high;
        /// the bottom-button y of 474 in LayoutBottomButtons is that height minus 46.
        /// </summary>
        private const float GridBottom = 584f;
        /// <summary>
        /// The strip starts 12 below the grid at 596, and its 60-high slots at StripTop + 4 end at
        /// 660, just above the footer at 672.
        /// </summary>
        private const float StripTop = GridBottom + 12f;
        private const float FooterTop = 672f;
        private const float DetailW = 270f;

        // === STATE =================================================================
        private static float _scrollY;
        /// <summary>
        /// The selection is held as a prefab name, not as an entry, so Selected resolves it again
        /// through CreativeCatalog.Find on every read and yields null once that name no longer
        /// resolves.
        /// </summary>
        private static string _selectedPrefab;
        /// <summary>
        /// State of the Max toggle; typing or stepping a quantity clears it, and CurrentOptions
        /// passes it on as UseMaxStack.
        /// </summary>
        private static bool _useMax;
        private static int _variant;
        private static bool _tamed;
        /// <summary>
        /// _quantity stays in 1..9999 because every writer clamps it, _quality and _variant are
        /// narrowed to the selected entry by RefreshOptions, and _level stays in 1..7 through its
        /// stepper.
        /// </summary>
        private static int _quantity = 1;
        private static int _quality = 1;
        private static int _level = 1;

        // === UI REFERENCES ==========================================================
        private static GameObject _window;
        private static RectTransform _windowRect;
        private static GameObject _creativePage;
        private static Button _pageCreativeButton;
        private static Button _pagePlayerButton;
        private static Button _pageWorldButton;
        private static TMP_InputField _searchField;
        private static TextMeshProUGUI _counter;
        private static TextMeshProUGUI _footer;
        /// <summary>
        /// Created in BuildGrid; ApplyFilter returns early while it is null.
        /// </summary>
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
        /// CanvasGroups on the option rows, dimmed or enabled by SetRowEnabled.
        /// </summary>
        private static CanvasGroup _rowQuantity;
        private static CanvasGroup _rowQuality;
        private static CanvasGroup _rowVariant;
        private static CanvasGroup _rowLevel;
        private static CanvasGroup _rowTamed;
        /// <summary>
        /// Action buttons; secondary and tertiary share one bottom row that LayoutBottomButtons
        /// splits or merges.
        /// </summary>
        private static Button _primaryButton;
        private static Button _secondaryButton;
        private static Button _tertiaryButton;
        /// <summary>
        /// _detailRoot holds the selection's content and _detailEmpty the placeholder text;
        /// RefreshDetails shows exactly one of them.
        /// </summary>
        private static GameObject _detailRoot;
        private static TextMeshProUGUI _detailEmpty;

        private enum Page { Creative, Player, World }
        /// <summary>
        /// Kept across rebuilds, so Open shows again whichever page was up.
        /// </summary>
        private static Page _page = Page.Creative;

        /// <summary>
        /// Records the page even before the window exists, so a later Open shows it. Once the
        /// window is built, exactly one of the three pages is active and its tab is highlighted.
        /// </summary>
        private static void ShowPage(Page page)
        {
            _page = page;
            if (_creativePage == null) return;
            _creativePage.SetActive(page == Page.Creative);

            PlayerPage.SetVisible(page == Page.Player);
            WorldPage.SetVisible(page == Page.World);

            UiKit.SetSelected(_pageCreativeButton, page == Page.Creative);
            UiKit.SetSelected(_pagePlayerButton, page == Page.Player);
            UiKit.SetSelected(_pageWorldButton, page == Page.World);

            // Only the creative page takes keyboard focus, in its search field. Every other page
            // drops any drag, hover and text focus, so typing and number keys do not reach the
            // hidden grid, and Tick then hands control to that page.
            if (page == Page.Creative)
            {
                _searchField.ActivateInputField();
                return;
            }
            EndDrag();
            // Cleared so the number keys cannot later assign an entry that the cursor left while
            // this page was hidden.
            _hovered = null;
            if (_searchField != null) _searchField.DeactivateInputField();
            if (_qtyField != null) _qtyField.DeactivateInputField();
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }

        // =====================================================================
        //  INVENTORY INTEGRATION
        // =====================================================================

        /// <summary>The game builds a new InventoryGui once the player exists; its trees are gone.</summary>
        internal static void OnInventoryAwake()
        {
            // Every cached reference and list is cleared, so the next Open calls Build again
            // against the new InventoryGui. _tab, _source, _search, _scrollY, _page, the selection
            // and the spawn options are kept, so the rebuilt menu comes back in the same state.
            // _inventoryHidden is reset without restoring any alpha, because the CanvasGroup it
            // refers to was in the old tree.
            _window = null;
            _creativePage = null;
            _pageWorldButton = null;
            _pagePlayerButton = null;
            _pageCreativeButton = null;

            // The player and world pages drop their own references in the same way.
            PlayerPage.Forget();
            WorldPage.Forget();

            _grid = null;
            _inventoryGroup = null;
            _inventoryHidden = false;
            // Cancels any open that is still waiting for the inventory to appear.
            _openPendingUntil = -1f;
            _shownVersion = -1;
            _hovered = null;
            DraggedEntry = null;
            _clearConfirmUntil = -1f;
            Filtered.Clear();
            Slots.Clear();
            TabButtons.Clear();
            SourceButtons.Clear();
        }

        /// <summary>Called from the hammer's "open crafting" key while no inventory window is up.</summary>
        internal static bool RequestOpenFromHammer()
        {
            // Returns false only when no InventoryGui exists; a denied request still returns true
            // after the denial message is shown in the centre of the screen.
            if (InventoryGui.instance == null) return false;
            Access.Denial denial = Access.Check();
            if (denial != Access.Denial.None)
            {
                if (Player.m_localPlayer != null)
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, Access.DenialMessage(denial));
                return true;
            }

            // If the inventory is already up, the menu opens at once. Otherwise the inventory's
            // visuals are hidden before Show so they never flash, and Tick completes the open once
            // IsVisible reports true, giving up after one second.
            if (InventoryGui.IsVisible()) Open();
            else
            {
                // Unscaled time keeps the one-second wait running even when the game's time scale
                // is zero.
                _openPendingUntil = Time.unscaledTime + 1f;
                HideInventoryVisuals();
                InventoryGui.instance.Show(null);
            }
            return true;
        }

        internal static bool IsTyping
        {
            get
            {
                // Text focus counts only while the menu is open; Tick uses it to keep typed digits
                // away from the hotbar keys and to let Esc inside a field close the menu.
                if (!IsOpen) return false;
                return (_searchField != null && _searchField.isFocused) || (_qtyField != null && _qtyField.isFocused);
            }
        }

        /// <summary>
        /// Per-frame update: finishes a pending open once the inventory is visible, closes
        /// the menu when access is lost or the inventory went away, and handles the
        /// hotbar number keys while an entry is hovered.
        /// </summary>
        internal static void Tick()
        {
            // Access and visibility are read once at the top, so every branch below works from the
            // same frame's values.
            bool allowed = Access.MenuAllowed;
            bool gameOpen = InventoryGui.IsVisible();

            // A positive _openPendingUntil means RequestOpenFromHammer is waiting. If the
            // inventory becomes visible, the menu opens. If the deadline passes first, the hidden
            // inventory visuals are restored and the request is dropped.
            if (_openPendingUntil > 0f)
            {
                if (gameOpen)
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

            // Everything below runs only while the window is active.
            if (!IsOpen) return;

            // Whatever closed the inventory, the menu goes with it.
            if (!allowed || (!gameOpen && _openPendingUntil < 0f))
            {
                // Close runs with its default, so the inventory is hidden as well whenever the
                // menu had hidden its visuals and the inventory is still visible.
                Close();
                return;
            }

            // Escape pressed while a text field has focus closes the menu here directly.
            if (IsTyping && ZInput.GetKeyDown(KeyCode.Escape))
            {
                Close();
                return;
            }

            // The clear button's armed state expires three seconds after the first click, and
            // ResetClearButton puts the normal label back.
            if (_clearConfirmUntil > 0f && Time.unscaledTime > _clearConfirmUntil) ResetClearButton();

            // The player and world pages run their own per-frame logic and skip the hotbar keys
            // below.
            if (_page == Page.Player) { PlayerPage.Tick(); return; }
            if (_page == Page.World)  { WorldPage.Tick();  return; }
            // Keys 1 to 8 assign the hovered entry to slots 0 to 7, because KeyCode.Alpha1 + i
            // walks the consecutive Alpha key codes. This is skipped while typing, so entering a
            // quantity such as 12 does not assign slots.
            if (!IsTyping && _hovered != null)
            {
                for (int i = 0; i < 8; i++)
                    if (ZInput.GetKeyDown(KeyCode.Alpha1 + i)) AssignHotbar(i, _hovered);
            }
        }

        // =====================================================================
        //  OPEN / CLOSE
        // =====================================================================

        private static void Open()
        {
            // Refuses to open without access or a visible inventory; this also covers the call
            // Tick makes for a pending open.
            if (!Access.MenuAllowed || !InventoryGui.IsVisible()) return;

            if (_window == null)
            {
                // Build sets _window early, so a failure partway leaves a half-built window
                // behind. It is destroyed, the reference is cleared and the inventory visuals are
                // restored, so the next Open starts from scratch.
                try { Build(); }
                catch (System.Exception ex)
                {
                    CreativeMenuPlugin.Log.LogError("Construction du menu créatif impossible : " + ex);
                    if (_window != null) Object.Destroy(_window);
                    _window = null;
                    ShowInventoryVisuals();
                    return;
                }
            }

            // SetActive BEFORE FitToScreen: a deactivated RectTransform has no size in Unity,
            // so fitting it first makes the menu grow without limit.
            _window.SetActive(true);
            // Moving the window to the last sibling draws it above the inventory panels under the
            // same root canvas.
            _window.transform.SetAsLastSibling();
            FitToScreen();
            HideInventoryVisuals();

            // The catalog is shared; entries that appeared later belong in the list.
            List<CatalogEntry> all = CreativeCatalog.GetAll();
            // The list is filtered again when the catalog's Version has changed since the last
            // fill or when the list is empty; otherwise the grid only repaints and keeps its own
            // scroll. After a refilter, the scroll saved by Close is put back.
            if (_shownVersion != CreativeCatalog.Version || Filtered.Count == 0)
            {
                _shownVersion = CreativeCatalog.Version;
                ApplyFilter(keepScroll: true);
                _grid.ScrollY = _scrollY;
            }
            else _grid.Refresh();

            // Details and the hotbar strip are refreshed on every open, so they show the current
            // favourites and hotbar assignments.
            RefreshDetails();
            RefreshHotbar();
            // An empty catalog replaces the footer hint with the empty-results text.
            if (all.Count == 0) _footer.text = Lang.Get("empty_results");
            // Applies the remembered page again and, on the creative page, focuses the search
            // field.
            ShowPage(_page);
        }

        internal static bool IsOpen => _window != null && _window.activeSelf;

        /// <summary>
        /// Closes the menu (and, unless asked otherwise, the inventory it rides on).
        ///
        /// As soon as this returns, no search field / quantity field is focused and there
        /// is no drag left open, so Esc never ends up closing the wrong window.
        /// </summary>
        internal static void Close(bool hideInventory = true)
        {
            // Does nothing before Build has run.
            if (_window == null) return;

            // The scroll is captured before the window is deactivated, so the next Open can
            // restore it.
            if (_grid != null) _scrollY = _grid.ScrollY;

            if (_searchField != null) _searchField.DeactivateInputField();
            if (_qtyField != null) _qtyField.DeactivateInputField();
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            EndDrag();

            if (_window.activeSelf) _window.SetActive(false);

            // The inventory is hidden only while the menu's own hiding of its visuals is in
            // effect. _closing stops a Close reached again from inside Hide from calling Hide a
            // second time, and the finally block clears the flag even if Hide throws.
            if (hideInventory && _inventoryHidden && !_closing && InventoryGui.IsVisible())
            {
                _closing = true;
                try { InventoryGui.instance.Hide(); }
                finally { _closing = false; }
            }
        }

        // When the inventory is shown without a pending menu open, its visuals come back.
        internal static void OnInventoryShow()
        {
            // While a hammer open is pending, the visuals stay hidden, so the inventory does not
            // flash before Tick opens the menu.
            if (_openPendingUntil < 0f) ShowInventoryVisuals();
        }

        private static void HideInventoryVisuals()
        {
            // The _inventoryHidden guard makes repeated calls harmless; without it, a second call
            // would save the already-zeroed alpha and ShowInventoryVisuals would restore an
            // invisible inventory. A CanvasGroup is added to the inventory root only when it has
            // none, and its alpha, interactable and blocksRaycasts values are saved for restoring.
            if (_inventoryHidden || InventoryGui.instance == null || InventoryGui.instance.m_inventoryRoot == null) return;
            var root = InventoryGui.instance.m_inventoryRoot.gameObject;
            _inventoryGroup = root.GetComponent<CanvasGroup>();
            if (_inventoryGroup == null) _inventoryGroup = root.AddComponent<CanvasGroup>();
            _savedAlpha = _inventoryGroup.alpha;
            _savedInteractable = _inventoryGroup.interactable;
            _savedBlocksRaycasts = _inventoryGroup.blocksRaycasts;
            // Alpha 0 instead of SetActive(false): the game keeps working with its own
            // GameObjects, and deactivating them could bite us back.
            _inventoryGroup.alpha = 0f;
            _inventoryGroup.interactable = false;
            _inventoryGroup.blocksRaycasts = false;
            _inventoryHidden = true;
        }

        private static void ShowInventoryVisuals()
        {
            if (!_inventoryHidden) return;
            // The flag is cleared before the null check, so a destroyed group still leaves the
            // state ready for the next HideInventoryVisuals.
            _inventoryHidden = false;
            if (_inventoryGroup == null) return;
            _inventoryGroup.alpha = _savedAlpha;
            _inventoryGroup.interactable = _savedInteractable;
            _inventoryGroup.blocksRaycasts = _savedBlocksRaycasts;
        }

        private static CanvasGroup _inventoryGroup;
        private static bool _inventoryHidden;
        private static float _savedAlpha;
        private static bool _savedInteractable, _savedBlocksRaycasts;
        /// <summary>
        /// Guards Close against re-entry while it hides the inventory.
        /// </summary>
        private static bool _closing;
        /// <summary>
        /// An unscaled-time deadline, or -1 when the button is not armed; _openPendingUntil below
        /// uses the same convention for a pending hammer open.
        /// </summary>
        private static float _clearConfirmUntil = -1f;
        /// <summary>
        /// The eight hotbar-strip components in index order, filled by BuildHotbarStrip and emptied
        /// by OnInventoryAwake.
        /// </summary>
        private static readonly List<MenuHotbarSlot> Slots = new List<MenuHotbarSlot>();
        private static float _openPendingUntil = -1f;

        /// <summary>
        /// Applies the configured window scale and fits the menu into a screen that is
        /// smaller than the virtual layout. Because the whole menu is scaled uniformly,
        /// its proportions stay intact. A resolution change while open takes effect when
        /// the menu is reopened.
        /// </summary>
        private static void FitToScreen()
        {
            // The configured scale is clamped to 0.5..2, then lowered so the window takes at most
            // 96% of the parent's width and 94% of its height. On a 1280 x 720 parent with scale
            // 1, the width allows 1280 x 0.96 / 1180 ≈ 1.04 and the height 0.94, so the menu is
            // drawn at 0.94. A parent with no size yet keeps the configured scale.
            var parent = _windowRect.parent as RectTransform;
            float wanted = Mathf.Clamp(CreativeMenuPlugin.WindowScale.Value, 0.5f, 2f);
            float fit = wanted;
            if (parent != null && parent.rect.width > 0f && parent.rect.height > 0f)
                fit = Mathf.Min(wanted, parent.rect.width * 0.96f / W, parent.rect.height * 0.94f / H);
            _windowRect.localScale = Vector3.one * fit;
        }

        // =====================================================================
        //  BUILD
        // =====================================================================

        private static void Build()
        {
            // The window goes under the root canvas of the inventory, so it shares that screen
            // space; if no canvas is found, it hangs under the InventoryGui itself.
            InventoryGui gui = InventoryGui.instance;
            Canvas canvas = gui.GetComponentInParent<Canvas>();
            Transform parent = canvas != null ? canvas.rootCanvas.transform : gui.transform;

            _window = new GameObject("CreativeMenuWindow", typeof(RectTransform), typeof(Image));
            // The window stays inactive while it is assembled; Open activates it.
            _window.SetActive(false);
            _windowRect = _window.GetComponent<RectTransform>();
            _windowRect.SetParent(parent, false);
            // A centre anchor and pivot with a zero position keep the window centred, and
            // FitToScreen's uniform scale around that pivot keeps it centred.
            _windowRect.anchorMin = _windowRect.anchorMax = _windowRect.pivot = new Vector2(0.5f, 0.5f);
            _windowRect.sizeDelta = new Vector2(W, H);
            _windowRect.anchoredPosition = Vector2.zero;
            // The backdrop is the game's own parchment frame; everything inside sits on
            // top of it, and the close button lives in the header strip.
            UiKit.StylePanel(_window.GetComponent<Image>());
            // The menu ignores parent canvas groups, so hiding the inventory's visuals never
            // hides or disables the menu itself.
            var windowGroup = _window.AddComponent<CanvasGroup>();
            windowGroup.ignoreParentGroups = true;
            windowGroup.alpha = 1f;
            windowGroup.interactable = true;
            windowGroup.blocksRaycasts = true;
            Transform root = _window.transform;

            // The three page tabs sit centred in the header strip.
            float pageW = DetailW, gap = 8f;
            // Three 270-wide tabs with 8 px gaps span 826 units, so the first tab starts at (1180
            // - 826) / 2 = 177.
            float pageLeft = (W - (3f * pageW + 2f * gap)) / 2f;
            _pageCreativeButton = UiKit.NewButton("PageCreative", root,
                new Vector2(pageLeft, 12f), new Vector2(pageW, 42f), Lang.Get("menu_title"), 22f);
            _pageCreativeButton.onClick.AddListener(() => { UiKit.PlayClick(); ShowPage(Page.Creative); });

            _pagePlayerButton = UiKit.NewButton("PagePlayer", root,
                new Vector2(pageLeft + pageW + gap, 12f), new Vector2(pageW, 42f), Lang.Get("top_player"), 22f);
            _pagePlayerButton.onClick.AddListener(() => { UiKit.PlayClick(); ShowPage(Page.Player); });

            _pageWorldButton = UiKit.NewButton("PageWorld", root,
                new Vector2(pageLeft + 2f * (pageW + gap), 12f), new Vector2(pageW, 42f), Lang.Get("top_world"), 22f);
            _pageWorldButton.onClick.AddListener(() => { UiKit.PlayClick(); ShowPage(Page.World); });

            // The close button sits against the right padding of the header.
            Button closeButton = UiKit.NewButton("Close", root,
                new Vector2(W - Pad - 44f, 14f), new Vector2(44f, 36f), "X", 20f);
            closeButton.onClick.AddListener(() => { UiKit.PlayClick(); Close(); });

            // === PAGE 1: creative (the original menu) ===
            _creativePage = UiKit.NewRect("CreativePage", root, Vector2.zero, new Vector2(W, H)).gameObject;
            // The creative page spans the full window from its origin, so the layout constants
            // place its children directly.
            Transform page = _creativePage.transform;
            BuildSidebar(page);
            BuildToolbar(page);
            BuildGrid(page);
            BuildDetails(page);
            BuildHotbarStrip(page);
            _footer = UiKit.NewText("Footer", page, new Vector2(Pad, FooterTop), new Vector2(W - 2f * Pad, 28f),
                Lang.Get("hint"), 15f, UiKit.TextDim, TextAlignmentOptions.Center);

            UiKit.NewText("Credits", root, new Vector2(W - Pad - 320f, 698f),
                new Vector2(320f, 18f),
                string.Format(Lang.Get("credits"), CreativeMenuPlugin.PluginVersion), 12f, UiKit.GoldDim,
                TextAlignmentOptions.MidlineRight);

            // === PAGES 2 and 3: character and world ===
            PlayerPage.Build(root, W, H);
            // The player and world pages are built beside it under the window root, and ShowPage
            // switches between the three.
            WorldPage.Build(root, W, H);

            // Follows the cursor while an entry is dragged out of the grid.
            _dragGhost = UiKit.NewImage("DragGhost", root, Vector2.zero, new Vector2(56f, 56f),
                new Color(1f, 1f, 1f, 0.85f));
            // A centred pivot puts the middle of the ghost on the cursor; MoveGhost supplies the
            // position.
            _dragGhost.preserveAspect = true;
            _dragGhost.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            _dragGhost.gameObject.SetActive(false);

            // Applies the kept tab, source and search text again without filtering yet, because
            // Open does the filtering; SetTextWithoutNotify keeps the search listener from firing
            // here.
            SelectTab(_tab, apply: false);
            SelectSource(_source, apply: false);
            _searchField.SetTextWithoutNotify(_search);
        }

        private static void BuildSidebar(Transform root)
        {
            // The array order is the on-screen order of the tabs; each listener captures its own
            // tab through the copy made inside the loop.
            Category[] tabs = {
                Category.Favorites, Category.Recents, Category.All,
                Category.WeaponsTools, Category.Armor, Category.Consumables, Category.Materials,
                Category.Pieces, Category.Nature, Category.Creatures, Category.Bosses, Category.Dlc
            };
            for (int i = 0; i < tabs.Length; i++)
            {
                Category tab = tabs[i];
                // Categories stack flush at 37 px; one 8 px break separates
                // Favorites / Recents / All from the real categories.
                float y = BodyTop + i * TabStep;
                // For example, Favorites sits at 64 and All at 138, Weapons at 64 + 3 x 37 + 8 =
                // 183, and the twelfth tab at 479, ending at 512.
                if (i >= 3) y += 8f;
                Button button = UiKit.NewButton("Tab" + tab, root, new Vector2(Pad, y),
                    new Vector2(SideW, 33f), TabLabel(tab), 17f);
                button.onClick.AddListener(() => { UiKit.PlayClick(); SelectTab(tab, apply: true); });
                // Keyed by category so SelectTab can highlight the chosen button; a rebuild
                // refills the dictionary after OnInventoryAwake cleared it.
                TabButtons[tab] = button;
            }

            // The source block starts 16 below the slot a thirteenth tab would take: 64 + 12 x 37
            // + 16 = 524, with its buttons at 548.
            float sourceY = BodyTop + tabs.Length * TabStep + 16f;
            UiKit.NewText("SourceLabel", root, new Vector2(Pad, sourceY), new Vector2(SideW, 22f),
                Lang.Get("source_label"), 15f, UiKit.Gold, TextAlignmentOptions.MidlineLeft);
            SourceFilter[] sources = { SourceFilter.All, SourceFilter.Vanilla, SourceFilter.Mods };
            string[] sourceNames = { Lang.Get("source_all"), Lang.Get("source_vanilla"), Lang.Get("source_mods") };
            // Three buttons share the sidebar width with 4 px gaps, (210 - 8) / 3 ≈ 67.3 each, and
            // the last one ends at x 230, the sidebar's right edge.
            float w = (SideW - 8f) / 3f;
            for (int i = 0; i < sources.Length; i++)
            {
                SourceFilter source = sources[i];
                Button button = UiKit.NewButton("Source" + source, root,
                    new Vector2(Pad + i * (w + 4f), sourceY + 24f), new Vector2(w, 32f), sourceNames[i], 14f);
                button.onClick.AddListener(() => { UiKit.PlayClick(); SelectSource(source, apply: true); });
                SourceButtons[source] = button;
            }

            // The clear button sits 62 above the footer, from y 610 to 650; its click runs the
            // two-step confirmation in OnClearInventory.
            _clearButton = UiKit.NewButton("ClearInventory", root,
                new Vector2(Pad, FooterTop - 62f), new Vector2(SideW, 40f),
                Lang.Get("clear_inventory"), 15f);
            _clearButton.onClick.AddListener(OnClearInventory);
        }

        private static void BuildToolbar(Transform root)
        {
            // The search field is 636 - 150 - 10 = 476 wide, and the counter fills the last 150
            // units, ending at x 878 like the scroll bar.
            float countW = 150f;
            // The search line spans the centre column, with the result counter on its right.
            _searchField = UiKit.NewInputField("Search", root,
                new Vector2(MainX, BodyTop), new Vector2(MainW - countW - 10f, 40f),
                Lang.Get("search_placeholder"), TMP_InputField.ContentType.Standard, 18f);
            // Every keystroke stores the text and filters again from the top of the list.
            _searchField.onValueChanged.AddListener(value => { _search = value; ApplyFilter(keepScroll: false); });
            _searchField.onSubmit.AddListener(_ =>
            {
                // Enter runs the primary action on the first visible hit.
                CatalogEntry first = _grid.First;
                // Enter with no results does nothing.
                if (first == null) return;
                Select(first);
                RunPrimary();
            });
            _counter = UiKit.NewText("Counter", root,
                new Vector2(MainX + MainW - countW, BodyTop), new Vector2(countW, 40f),
                string.Empty, 16f, UiKit.TextDim, TextAlignmentOptions.MidlineRight);
        }

        private static void BuildGrid(Transform root)
        {
            // The grid fills the centre column down to the hotbar strip and leaves room
            // for the scroll bar on its right.
            float barW = 22f, gap = 6f;
            // The frame is 636 - 22 - 6 = 608 wide and 584 - 114 = 470 high; the scroll bar takes
            // the last 22 units of the column.
            float frameW = MainW - barW - gap;
            float bodyH = GridBottom - GridTop;
            RectTransform frame = UiKit.NewFrame("GridFrame", root,
                new Vector2(MainX, GridTop), new Vector2(frameW, bodyH), new Color(0.03f, 0.025f, 0.02f, 0.85f));
            Scrollbar bar = UiKit.NewScrollbar(root,
                new Vector2(MainX + frameW + gap, GridTop), new Vector2(barW, bodyH));
            // The grid receives the frame's size and the scroll bar. The callbacks route clicks,
            // hover and drags back into this class, and IsSelected compares prefab names with the
            // stored selection.
            _grid = new CreativeGrid(frame, frame.sizeDelta, bar);
            _grid.Clicked = OnCellClicked;
            _grid.Hovered = OnCellHovered;
            _grid.Dragged = OnCellDragged;
            _grid.IsSelected = entry => entry.PrefabName == _selectedPrefab;
        }

        private static void BuildDetails(Transform root)
        {
            // The panel runs from the top of the body to the bottom of the grid, 520 high; the
            // content width w is three units less than the panel's.
            float panelH = GridBottom - BodyTop;
            RectTransform panel = UiKit.NewFrame("Details", root,
                new Vector2(DetailX, BodyTop), new Vector2(DetailW, panelH), new Color(0.04f, 0.03f, 0.02f, 0.88f));

            float w = DetailW - 3f;
            _detailEmpty = UiKit.NewText("Empty", panel, new Vector2(16f, 0f), new Vector2(w - 32f, panelH),
                Lang.Get("details_empty"), 16f, UiKit.TextDim, TextAlignmentOptions.Center, wrap: true);

            _detailRoot = UiKit.NewRect("Content", panel, Vector2.zero, new Vector2(w, panelH)).gameObject;
            Transform content = _detailRoot.transform;

            Sprite slotSprite; Image.Type slotType;
            UiKit.GetSlotStyle(out slotSprite, out slotType);
            // The icon slot is centred at (267 - 84) / 2 = 91.5. The icon sits 8 units inside it,
            // and a "?" fallback shows when the entry has no sprite.
            Image iconBox = UiKit.NewImage("IconSlot", content,
                new Vector2((w - 84f) / 2f, 12f), new Vector2(84f, 84f), UiKit.SlotTint);
            // The slot sprite is applied only when GetSlotStyle returned one; otherwise the box
            // stays a plain tinted image.
            if (slotSprite != null) { iconBox.sprite = slotSprite; iconBox.type = slotType; }
            _detailIcon = UiKit.NewImage("Icon", iconBox.transform, new Vector2(8f, 8f), new Vector2(68f, 68f), Color.white);
            _detailIcon.preserveAspect = true;
            _detailFallback = UiKit.NewText("Fallback", iconBox.transform, Vector2.zero, new Vector2(84f, 84f),
                "?", 38f, UiKit.Gold, TextAlignmentOptions.Center);

            _favoriteButton = UiKit.NewButton("Favorite", content,
                new Vector2(w - 48f, 12f), new Vector2(38f, 36f), string.Empty, 12f);
            _detailFavorite = UiKit.NewDiamond(_favoriteButton.transform, new Vector2(19f, 18f), 13f, UiKit.Gold);
            // Toggles the selected entry's favourite state. On the Favorites tab the list is
            // filtered again, so an unfavoured entry leaves the grid; on any other tab a repaint
            // is enough.
            _favoriteButton.onClick.AddListener(() =>
            {
                CatalogEntry entry = Selected;
                if (entry == null) return;
                UiKit.PlayClick();
                UserData.ToggleFavorite(entry.PrefabName);
                if (_tab == Category.Favorites) ApplyFilter(keepScroll: true); else _grid.Refresh();
                RefreshDetails();
            });

            _detailName = UiKit.NewText("Name", content, new Vector2(10f, 102f), new Vector2(w - Pad, 30f),
                string.Empty, 21f, UiKit.Gold, TextAlignmentOptions.Center);

            _detailInfo = UiKit.NewText("Info", content, new Vector2(10f, 132f), new Vector2(w - Pad, 48f),
                string.Empty, 13f, UiKit.TextDim, TextAlignmentOptions.Top, wrap: true);
            _detailDesc = UiKit.NewText("Desc", content, new Vector2(12f, 182f), new Vector2(w - 24f, 64f),
                string.Empty, 14f, UiKit.TextColor, TextAlignmentOptions.TopLeft, wrap: true);

            // Option rows, 36 px apart; rows that do not apply to the selected entry are
            // dimmed by RefreshOptions.
            float rowY = 254f;
            // Quantity row layout: minus at 92, the field from 122 to 176, plus from 178 to 206,
            // and Max from 208 to the row's right edge at 259.
            _rowQuantity = OptionRow(content, "RowQuantity", rowY, Lang.Get("quantity"));
            Button minus = UiKit.NewButton("Minus", _rowQuantity.transform, new Vector2(92f, 0f), new Vector2(28f, 30f), "-", 18f);
            _qtyField = UiKit.NewInputField("Qty", _rowQuantity.transform,
                new Vector2(122f, 0f), new Vector2(54f, 30f), "1", TMP_InputField.ContentType.IntegerNumber, 16f);
            // Four characters cap typed input at 9999, the same upper bound the clamps use.
            _qtyField.characterLimit = 4;
            Button plus = UiKit.NewButton("Plus", _rowQuantity.transform, new Vector2(178f, 0f), new Vector2(28f, 30f), "+", 18f);
            _maxButton = UiKit.NewButton("Max", _rowQuantity.transform, new Vector2(208f, 0f),
                new Vector2(w - 216f, 30f), Lang.Get("max"), 14f);
            // Minus and plus jump between the preset values in QuantitySteps, and SetQuantity also
            // clears Max.
            minus.onClick.AddListener(() => SetQuantity(StepQuantity(-1)));
            plus.onClick.AddListener(() => SetQuantity(StepQuantity(1)));
            _maxButton.onClick.AddListener(() => { UiKit.PlayClick(); _useMax = !_useMax; RefreshOptions(); });
            _qtyField.onValueChanged.AddListener(v =>
            {
                // Only parsable input updates the quantity and clears Max; an empty or partial
                // field leaves the last valid value in _quantity.
                if (int.TryParse(v, out int n)) { _quantity = Mathf.Clamp(n, 1, 9999); _useMax = false; RefreshMaxButton(); }
            });
            _qtyField.onEndEdit.AddListener(_ => RefreshOptions());

            rowY += 36f;
            _rowQuality = OptionRow(content, "RowQuality", rowY, Lang.Get("quality"));
            // Quality only has a floor of 1 here, and RefreshOptions then clamps it to the entry's
            // MaxQuality. Variant has a floor of 0 in the same way, and level stays in 1..7.
            _qualityValue = Stepper(_rowQuality.transform, dir => { _quality = Mathf.Max(1, _quality + dir); });
            rowY += 36f;
            _rowVariant = OptionRow(content, "RowVariant", rowY, Lang.Get("variant"));
            _variantValue = Stepper(_rowVariant.transform, dir => { _variant = Mathf.Max(0, _variant + dir); });
            rowY += 36f;
            _rowLevel = OptionRow(content, "RowLevel", rowY, Lang.Get("level"));
            _levelValue = Stepper(_rowLevel.transform, dir => { _level = Mathf.Clamp(_level + dir, 1, CreatureLevels.MaxLevel); });
            rowY += 36f;
            _rowTamed = OptionRow(content, "RowTamed", rowY, Lang.Get("tamed"));
            // Toggles taming; RefreshOptions then relabels and highlights the button.
            _tamedButton = UiKit.NewButton("Tamed", _rowTamed.transform, new Vector2(92f, 0f),
                new Vector2(w - 100f, 30f), string.Empty, 14f);
            _tamedButton.onClick.AddListener(() => { UiKit.PlayClick(); _tamed = !_tamed; RefreshOptions(); });

            // The primary button covers 428 to 470 of the 520-high panel. Secondary and tertiary
            // start at panelH - 46 = 474 and are resized by LayoutBottomButtons.
            _primaryButton = UiKit.NewButton("Primary", content, new Vector2(10f, panelH - 92f),
                new Vector2(w - Pad, 42f), string.Empty, 19f);
            _primaryButton.onClick.AddListener(() => RunPrimary());
            _secondaryButton = UiKit.NewButton("Secondary", content, new Vector2(10f, panelH - 46f),
                new Vector2(w - Pad, 34f), string.Empty, 15f);
            _secondaryButton.onClick.AddListener(() => RunSecondary());
            _tertiaryButton = UiKit.NewButton("Tertiary", content, new Vector2(10f, panelH - 46f),
                new Vector2(w - Pad, 34f), string.Empty, 15f);
            _tertiaryButton.onClick.AddListener(() => RunTertiary());
        }

        private static CanvasGroup OptionRow(Transform parent, string name, float y, string label)
        {
            // Each option row is 251 wide at x 8, with its label in the first 86 units and
            // controls from 92. The returned CanvasGroup lets SetRowEnabled dim the whole row.
            RectTransform row = UiKit.NewRect(name, parent, new Vector2(8f, y), new Vector2(251f, 30f));
            UiKit.NewText("Label", row, new Vector2(4f, 0f), new Vector2(86f, 30f), label, 15f,
                UiKit.TextColor, TextAlignmentOptions.MidlineLeft);
            return row.gameObject.AddComponent<CanvasGroup>();
        }

        private static TextMeshProUGUI Stepper(Transform row, System.Action<int> change)
        {
            // Each click applies its delta and then runs RefreshOptions, which clamps the value to
            // the selected entry and rewrites the value text returned here.
            Button minus = UiKit.NewButton("Minus", row, new Vector2(92f, 0f), new Vector2(34f, 30f), "-", 18f);
            TextMeshProUGUI value = UiKit.NewText("Value", row, new Vector2(128f, 0f), new Vector2(64f, 30f),
                "1", 17f, UiKit.Gold, TextAlignmentOptions.Center);
            Button plus = UiKit.NewButton("Plus", row, new Vector2(194f, 0f), new Vector2(34f, 30f), "+", 18f);
            minus.onClick.AddListener(() => { UiKit.PlayClick(); change(-1); RefreshOptions(); });
            plus.onClick.AddListener(() => { UiKit.PlayClick(); change(1); RefreshOptions(); });
            return value;
        }

        private static void BuildHotbarStrip(Transform root)
        {
            UiKit.NewText("HotbarLabel", root, new Vector2(MainX, StripTop + 4f), new Vector2(160f, 26f),
                Lang.Get("hotbar_label"), 16f, UiKit.Gold, TextAlignmentOptions.MidlineLeft);
            UiKit.NewText("HotbarHelp", root, new Vector2(MainX, StripTop + 28f), new Vector2(164f, 46f),
                Lang.Get("hotbar_help"), 12f, UiKit.TextDim, TextAlignmentOptions.TopLeft, wrap: true);

            Sprite slotSprite; Image.Type slotType;
            UiKit.GetSlotStyle(out slotSprite, out slotType);
            float cell = 60f;
            float gap = 9f;
            // Slots start 170 units right of the labels and step 69 (60 + 9), so slot 8 begins at
            // 412 + 7 x 69 = 895.
            float startX = MainX + 170f;
            for (int index = 0; index < 8; index++)
            {
                RectTransform cellRect = UiKit.NewRect("Slot" + (index + 1), root,
                    new Vector2(startX + index * (cell + gap), StripTop + 4f), new Vector2(cell, cell));
                Image background = cellRect.gameObject.AddComponent<Image>();
                if (slotSprite != null) { background.sprite = slotSprite; background.type = slotType; }
                background.color = UiKit.SlotTint;
                // Each slot records its index, background, icon and label, and RefreshHotbar later
                // fills the icon and label from UserData.
                MenuHotbarSlot slot = cellRect.gameObject.AddComponent<MenuHotbarSlot>();
                slot.Index = index;
                slot.Background = background;
                slot.Icon = UiKit.NewImage("Icon", cellRect, new Vector2(7f, 7f), new Vector2(cell - 14f, cell - 14f), Color.white);
                slot.Icon.preserveAspect = true;
                slot.Label = UiKit.NewText("Name", cellRect, new Vector2(2f, 2f), new Vector2(cell - 4f, cell - 4f),
                    string.Empty, 10f, UiKit.TextColor, TextAlignmentOptions.Center, wrap: true);
                // The printed number matches the key, 1 to 8, that Tick maps to this slot.
                TextMeshProUGUI number = UiKit.NewText("Number", cellRect, new Vector2(4f, cell - 20f),
                    new Vector2(20f, 18f), (index + 1).ToString(), 14f, UiKit.Gold, TextAlignmentOptions.BottomLeft);
                number.fontStyle = FontStyles.Bold;
                Slots.Add(slot);
            }
        }

        // =====================================================================
        //  NAVIGATION
        // =====================================================================

        private static Category _tab = Category.All;
        private static SourceFilter _source = SourceFilter.All;
        private static string _search = string.Empty;
        private static int _shownVersion = -1;
        private static readonly Dictionary<Category, Button> TabButtons = new Dictionary<Category, Button>();
        private static readonly Dictionary<SourceFilter, Button> SourceButtons = new Dictionary<SourceFilter, Button>();

        private static string TabLabel(Category tab)
        {
            // Any category without its own case falls through to the DLC label.
            switch (tab)
            {
                case Category.Favorites: return Lang.Get("tab_favorites");
                case Category.Recents: return Lang.Get("tab_recents");
                case Category.All: return Lang.Get("tab_all");
                case Category.WeaponsTools: return Lang.Get("tab_weapons");
                case Category.Armor: return Lang.Get("tab_armor");
                case Category.Consumables: return Lang.Get("tab_consumables");
                case Category.Materials: return Lang.Get("tab_materials");
                case Category.Pieces: return Lang.Get("tab_pieces");
                case Category.Creatures: return Lang.Get("tab_creatures");
                case Category.Bosses: return Lang.Get("tab_bosses");
                case Category.Nature: return Lang.Get("tab_nature");
                default: return Lang.Get("tab_dlc");
            }
        }

        private static void SelectTab(Category tab, bool apply)
        {
            // With apply false only the highlight changes; Build uses this before the search text
            // is restored.
            _tab = tab;
            foreach (var pair in TabButtons) UiKit.SetSelected(pair.Value, pair.Key == tab);
            if (apply) ApplyFilter(keepScroll: false);
        }

        private static void SelectSource(SourceFilter source, bool apply)
        {
            _source = source;
            foreach (var pair in SourceButtons) UiKit.SetSelected(pair.Value, pair.Key == source);
            if (apply) ApplyFilter(keepScroll: false);
        }

        /// <summary>
        /// A reused list handed to the grid; ApplyFilter clears and refills it in place, and
        /// OnInventoryAwake empties it.
        /// </summary>
        private static readonly List<CatalogEntry> Filtered = new List<CatalogEntry>();

        private static void ApplyFilter(bool keepScroll)
        {
            if (_grid == null) return;
            // The query is trimmed and lowercased once for each filter pass.
            string query = (_search ?? string.Empty).Trim().ToLowerInvariant();
            Filtered.Clear();

            // Recents keep their most-recent-first order instead of the catalog's.
            if (_tab == Category.Recents)
            {
                // Recents whose prefab no longer resolves in the catalog are skipped.
                foreach (string prefab in UserData.Recents)
                {
                    CatalogEntry entry = CreativeCatalog.Find(prefab);
                    if (entry != null && Matches(entry, query)) Filtered.Add(entry);
                }
            }
            else
            {
                foreach (CatalogEntry entry in CreativeCatalog.GetAll())
                {
                    // Favorites keeps only favourited entries, from every category.
                    if (_tab == Category.Favorites && !UserData.IsFavorite(entry.PrefabName)) continue;
                    // Only tabs ordered after All in the Category enum narrow the list to their
                    // own category.
                    if (_tab > Category.All && entry.Category != _tab) continue;
                    if (!Matches(entry, query)) continue;
                    Filtered.Add(entry);
                }
            }

            // The empty-grid message names the empty favourites or recents list only when no
            // search is active; a search with no hits shows the generic text.
            string empty = _tab == Category.Favorites && query.Length == 0 ? Lang.Get("empty_favorites")
                : _tab == Category.Recents && query.Length == 0 ? Lang.Get("empty_recents")
                : Lang.Get("empty_results");
            _grid.SetData(Filtered, keepScroll, empty);
            // The counter reports the count after the tab, source and search filters.
            _counter.text = Filtered.Count + " " + Lang.Get("results");
        }

        private static bool Matches(CatalogEntry entry, string query)
        {
            // The source filter applies first, then a substring search. string.Contains is ordinal
            // and case-sensitive, so the lowercased query only matches a SearchKey stored in
            // lowercase; an empty query matches everything.
            if (_source == SourceFilter.Vanilla && !entry.IsVanilla) return false;
            if (_source == SourceFilter.Mods && entry.IsVanilla) return false;
            return query.Length == 0 || entry.SearchKey.Contains(query);
        }

        // =====================================================================
        //  DETAILS AND ACTIONS
        // =====================================================================

        private static CatalogEntry Selected => CreativeCatalog.Find(_selectedPrefab);

        private static void Select(CatalogEntry entry)
        {
            // Null clears the selection; the grid repaints its selected marker and the detail
            // panel switches to the placeholder.
            _selectedPrefab = entry != null ? entry.PrefabName : null;
            _grid.Refresh();
            RefreshDetails();
        }

        private static void OnCellClicked(CatalogEntry entry, PointerEventData e)
        {
            // Left click selects, and a double click also runs the primary action. Right click
            // selects and runs a quick action of one unit without max stack. Middle click toggles
            // the favourite, filtering again on the Favorites tab so the entry leaves the list.
            switch (e.button)
            {
                case PointerEventData.InputButton.Left:
                    UiKit.PlayClick();
                    Select(entry);
                    if (e.clickCount >= 2) RunPrimary();
                    break;
                case PointerEventData.InputButton.Right:
                    UiKit.PlayClick();
                    Select(entry);
                    Run(entry, ActionOptionsQuick(entry));
                    break;
                case PointerEventData.InputButton.Middle:
                    UiKit.PlayClick();
                    UserData.ToggleFavorite(entry.PrefabName);
                    if (_tab == Category.Favorites) ApplyFilter(keepScroll: true); else _grid.Refresh();
                    RefreshDetails();
                    break;
            }
        }

        private static ActionOptions ActionOptionsQuick(CatalogEntry entry)
        {
            // Starts from the panel's options so quality, variant, level and taming still apply,
            // then forces a single unit.
            ActionOptions options = CurrentOptions(entry);
            options.Quantity = 1;
            options.UseMaxStack = false;
            return options;
        }

        private static void RunPrimary()
        {
            // Acts on the stored selection with the panel's current options.
            CatalogEntry entry = Selected;
            if (entry != null) Run(entry, CurrentOptions(entry));
        }

        private static void RunSecondary()
        {
            CatalogEntry entry = Selected;
            // Only items have an alternative action. With a world prefab the entry goes to the
            // inventory, without one it is placed as decor, matching the label RefreshOptions
            // gives the button.
            if (entry == null || entry.Kind != EntryKind.Item) return;
            ActionOptions options = CurrentOptions(entry);
            // Secondary does the opposite of what the primary action would do.
            if (entry.WorldPrefab != null) options.ToInventory = true; else options.PlaceAsDecor = true;
            Run(entry, options);
        }

        private static void RunTertiary()
        {
            CatalogEntry entry = Selected;
            // Runs only for entries that have a set, with WholeSet added to the panel's options.
            if (entry == null || !entry.HasSet) return;
            ActionOptions options = CurrentOptions(entry);
            options.WholeSet = true;
            Run(entry, options);
        }

        internal static ActionOptions CurrentOptions(CatalogEntry entry)
        {
            // Quality and variant are clamped to the entry, so a value carried over from another
            // entry never exceeds it: _variant 4 with 2 variants becomes 1. Without an entry they
            // fall back to quality 1 and variant 0.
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

        private static void Run(CatalogEntry entry, ActionOptions options)
        {
            // A successful action closes the menu and, through Close's default, the inventory as
            // well. A failed action on the Recents tab filters again, so the grid matches
            // UserData.Recents.
            UiKit.PlayClick();
            if (CreativeActions.Activate(entry, options))
            {
                // After a successful action the menu simply gets out of the way.
                Close();
            }
            else if (_tab == Category.Recents)
            {
                ApplyFilter(keepScroll: true);
            }
        }

        /// <summary>
        /// The entry under the cursor, set by the grid's hover callback and read by Tick for the
        /// number keys; it is cleared on page switches and rebuilds.
        /// </summary>
        private static CatalogEntry _hovered;

        private static void OnCellHovered(CatalogEntry entry)
        {
            _hovered = entry;
            if (_footer == null) return;
            // Leaving every cell restores the hint. Otherwise the footer shows the display name,
            // the prefab name and a favourite tag, using TextMeshPro rich-text colours.
            if (entry == null) { _footer.text = Lang.Get("hint"); return; }
            string fav = UserData.IsFavorite(entry.PrefabName) ? "   <color=#ffbe62>(" + Lang.Get("favorite") + ")</color>" : string.Empty;
            _footer.text = "<color=#ffbe62>" + entry.DisplayName + "</color>   <color=#9a9a9a>" + entry.PrefabName + "</color>" + fav;
        }

        private static void RefreshDetails()
        {
            CatalogEntry entry = Selected;
            // Shows either the detail content or the placeholder, never both, then fills the icon,
            // name, info and description from the entry.
            _detailRoot.SetActive(entry != null);
            _detailEmpty.gameObject.SetActive(entry == null);
            if (entry == null) return;

            _detailIcon.sprite = entry.Icon;
            _detailIcon.enabled = entry.Icon != null;
            // An entry whose DLC is not owned has its icon drawn at 40% opacity.
            _detailIcon.color = entry.DlcOwned ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            _detailFallback.enabled = entry.Icon == null;
            _detailName.text = entry.DisplayName;
            _detailFavorite.color = UserData.IsFavorite(entry.PrefabName) ? UiKit.Gold : new Color(0.4f, 0.33f, 0.22f, 1f);

            // Info reads category and source, then the prefab name, then an owned or not-owned
            // line only when the entry lists a DLC.
            string info = TabLabel(entry.Category) + "  ·  "
                + (entry.IsVanilla ? Lang.Get("source_vanilla") : Lang.Get("source_mods"))
                + "\n<color=#7d7a72>" + entry.PrefabName + "</color>";
            if (entry.Dlc.Length > 0)
                info += "\n" + (entry.DlcOwned
                    ? "<color=#7fd36b>" + Lang.Get("dlc_owned") + "</color>"
                    : "<color=#e05a4f>" + Lang.Get("dlc_not_owned") + "</color>");
            _detailInfo.text = info;
            _detailDesc.text = entry.Description;
            // RefreshOptions completes the panel with the option rows and buttons.
            RefreshOptions();
        }

        private static void RefreshOptions()
        {
            CatalogEntry entry = Selected;
            // Runs only with a selection and a built panel, so stepper and toggle clicks without
            // either stop after changing their value.
            if (entry == null || _detailRoot == null) return;
            bool isItem = entry.Kind == EntryKind.Item;
            bool isCreature = entry.Kind == EntryKind.Creature;
            // Rows whose option does not apply to the selected kind of entry are dimmed.
            SetRowEnabled(_rowQuantity, isItem || isCreature);
            SetRowEnabled(_rowQuality, isItem && entry.MaxQuality > 1);
            SetRowEnabled(_rowVariant, isItem && entry.Variants > 1);
            SetRowEnabled(_rowLevel, isCreature);
            SetRowEnabled(_rowTamed, isCreature);
            // The stored quality and variant are narrowed to this entry and stay that way, so
            // selecting an entry with fewer variants lowers the value for later entries too. The
            // Max guards keep each clamp range valid when MaxQuality or Variants is below 1.
            _quality = Mathf.Clamp(_quality, 1, Mathf.Max(1, entry.MaxQuality));
            _variant = Mathf.Clamp(_variant, 0, Mathf.Max(0, entry.Variants - 1));
            _qualityValue.text = isItem ? _quality + " / " + entry.MaxQuality : "-";
            // Variant is shown one-based: a stored 0 out of 3 variants reads "1 / 3".
            _variantValue.text = isItem ? (_variant + 1) + " / " + entry.Variants : "-";
            // Level 1 shows zero stars and level 7 shows six.
            _levelValue.text = string.Format(Lang.Get("stars_value"), _level - 1);
            UiKit.SetLabel(_tamedButton, _tamed ? Lang.Get("yes") : Lang.Get("no"));
            UiKit.SetSelected(_tamedButton, _tamed);
            // The field is rewritten only while it is not being edited, so a value that is being
            // typed is not replaced partway through.
            if (!_qtyField.isFocused) _qtyField.SetTextWithoutNotify(_quantity.ToString());
            RefreshMaxButton();

            // Placeable entries are placed, creatures spawned, everything else is handed
            // over into the inventory.
            string primary;
            if (entry.PlacesWithHammer) primary = Lang.Get("action_place");
            else if (isCreature) primary = Lang.Get("action_spawn");
            else primary = Lang.Get("action_give");
            UiKit.SetLabel(_primaryButton, primary);

            // Every item gets the secondary button; the tertiary set button appears only for items
            // that have a set and no world prefab.
            bool wantSecondary = isItem;
            bool wantTertiary = isItem && entry.WorldPrefab == null && entry.HasSet;
            _secondaryButton.gameObject.SetActive(wantSecondary);
            _tertiaryButton.gameObject.SetActive(wantTertiary);
            if (wantSecondary)
                UiKit.SetLabel(_secondaryButton, entry.WorldPrefab != null
                    ? Lang.Get("action_to_inventory") : Lang.Get("action_place_decor"));
            if (wantTertiary) UiKit.SetLabel(_tertiaryButton, Lang.Get("action_give_set"));
            // The bottom row is split only when the tertiary button is shown.
            LayoutBottomButtons(wantTertiary);
        }

        /// <summary>
        /// Two buttons side by side when an alternative action exists, one full-width
        /// button otherwise, always inside the panel's 10 px margins.
        /// </summary>
        private static void LayoutBottomButtons(bool two)
        {
            // With w = 270 - 3 - 20 = 247 and a 6 gap, each half is 120.5: secondary covers 10 to
            // 130.5 and tertiary starts at 16 + 120.5 = 136.5, ending at 257, 10 short of the 267
            // content width. With one button, secondary spans the full 247.
            float w = DetailW - 3f - Pad;
            float y = 474f, gap = 6f;
            float half = (w - gap) / 2f;
            UiKit.Place((RectTransform)_secondaryButton.transform,
                new Vector2(10f, y), new Vector2(two ? half : w, 34f));
            UiKit.Place((RectTransform)_tertiaryButton.transform,
                new Vector2(16f + half, y), new Vector2(half, 34f));
        }

        private static void RefreshMaxButton()
        {
            UiKit.SetSelected(_maxButton, _useMax);
        }

        private static void SetRowEnabled(CanvasGroup row, bool enabled)
        {
            // Dimmed rows stay in place at 35% opacity and stop taking clicks, so the layout never
            // shifts between entries.
            row.alpha = enabled ? 1f : 0.35f;
            row.interactable = enabled;
            row.blocksRaycasts = enabled;
        }

        /// <summary>
        /// Preset quantities that the minus and plus buttons jump between.
        /// </summary>
        private static readonly int[] QuantitySteps = { 1, 5, 10, 20, 50, 100, 250, 500, 999 };

        private static int StepQuantity(int direction)
        {
            // Up returns the first step above the current quantity, or keeps a quantity at or past
            // the last step; down returns the last step below it, or 1. From 7, plus gives 10 and
            // minus gives 5; from 999 or 5000, plus stays; from 1, minus stays at 1.
            int[] steps = QuantitySteps;
            if (direction > 0)
            {
                foreach (int step in steps) if (step > _quantity) return step;
                return Mathf.Max(steps[steps.Length - 1], _quantity);
            }
            for (int i = steps.Length - 1; i >= 0; i--) if (steps[i] < _quantity) return steps[i];
            return 1;
        }

        private static void SetQuantity(int value)
        {
            UiKit.PlayClick();
            // Clamps the value, clears Max and updates the field without firing its change
            // listener, then refreshes the rows.
            _quantity = Mathf.Clamp(value, 1, 9999);
            _useMax = false;
            _qtyField.SetTextWithoutNotify(_quantity.ToString());
            RefreshOptions();
        }

        // =====================================================================
        //  OWN INVENTORY: clear
        // =====================================================================

        private static void OnClearInventory()
        {
            // Two-step confirmation: the first click arms the button for three seconds of unscaled
            // time and shows the confirm label. A second click within that time resets the button
            // and clears the local player's inventory, and Tick disarms the button once the time
            // runs out.
            UiKit.PlayClick();
            if (_clearConfirmUntil < 0f)
            {
                _clearConfirmUntil = Time.unscaledTime + 3f;
                UiKit.SetLabel(_clearButton, "<color=#e05a4f>" + Lang.Get("clear_confirm") + "</color>");
                return;
            }
            ResetClearButton();
            if (Player.m_localPlayer != null) CreativeActions.ClearInventory(Player.m_localPlayer);
        }

        private static void ResetClearButton()
        {
            // Used both after a confirmed clear and when Tick finds the deadline passed; the null
            // check covers a call before the sidebar exists.
            _clearConfirmUntil = -1f;
            if (_clearButton != null) UiKit.SetLabel(_clearButton, Lang.Get("clear_inventory"));
        }

        // =====================================================================
        //  HOTBAR
        // =====================================================================

        internal static void AssignHotbar(int slot, CatalogEntry entry)
        {
            // Null entries are ignored and creatures are refused with a centre message; every
            // other kind is stored by prefab name.
            if (entry == null) return;
            if (entry.Kind == EntryKind.Creature)
            {
                if (Player.m_localPlayer != null)
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, Lang.Get("hotbar_no_creatures"));
                return;
            }
            UiKit.PlayClick();

            // Assigning moves: an item that is already on the hotbar leaves its old slot, so
            // reordering never leaves a duplicate behind and every slot's number key
            // keeps meaning the position the player can see.
            int existing = UserData.HotbarNumberOf(entry.PrefabName);
            // HotbarNumberOf is one-based, with 0 meaning not assigned, so an entry on number 3
            // has index 2 cleared before it is written to the new index. Assigning an entry to the
            // slot it already holds clears that slot and writes it again.
            if (existing > 0) UserData.SetHotbar(existing - 1, null);

            UserData.SetHotbar(slot, entry.PrefabName);
            // The message shows the slot one-based, matching the number printed on it.
            if (Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,
                    string.Format(Lang.Get("hotbar_assigned"), entry.DisplayName, slot + 1));
        }

        /// <summary>Updates the hotbar strip's icons and labels from the saved assignments.</summary>
        internal static void RefreshHotbar()
        {
            // Empty slots show nothing. A slot with an icon shows only the icon; one whose entry
            // has no icon, or whose prefab is no longer in the catalog, shows the display name or
            // the raw prefab name as text.
            foreach (MenuHotbarSlot slot in Slots)
            {
                if (slot == null) continue;
                string prefab = UserData.GetHotbar(slot.Index);
                CatalogEntry entry = CreativeCatalog.Find(prefab);
                Sprite icon = entry != null ? entry.Icon : null;
                slot.Icon.sprite = icon;
                slot.Icon.enabled = icon != null;
                slot.Label.text = prefab != null && icon == null ? (entry != null ? entry.DisplayName : prefab) : string.Empty;
            }
            // The grid is repainted only while the menu is open.
            if (_grid != null && IsOpen) _grid.Refresh();
        }

        internal static void OnHotbarSlotClicked(int slot, PointerEventData e)
        {
            // Right click empties the slot. Any other button selects the slot's entry if it still
            // resolves, and a double click also runs the primary action; an empty or unknown slot
            // ignores the click.
            string prefab = UserData.GetHotbar(slot);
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
                if (e.clickCount >= 2) RunPrimary();
            }
        }

        // =====================================================================
        //  DRAG FEEDBACK
        // =====================================================================

        internal static CatalogEntry DraggedEntry;
        /// <summary>
        /// DraggedEntry stays set from drag begin until EndDrag and is internal, so other code can
        /// read which entry is being dragged; the ghost image follows the cursor in the meantime.
        /// </summary>
        private static Image _dragGhost;
        private static void OnCellDragged(CatalogEntry entry, PointerEventData e, DragPhase phase)
        {
            // Begin shows the ghost with the entry's icon, disabling the image when there is none,
            // raises it above every sibling and places it at once. Move events that arrive after
            // the drag has ended are ignored.
            if (phase == DragPhase.Begin)
            {
                DraggedEntry = entry;
                _dragGhost.sprite = entry.Icon;
                _dragGhost.enabled = entry.Icon != null;
                _dragGhost.gameObject.SetActive(true);
                _dragGhost.transform.SetAsLastSibling();
                MoveGhost(e);
            }
            else if (phase == DragPhase.Move && DraggedEntry != null)
            {
                MoveGhost(e);
            }
            else if (phase == DragPhase.End)
            {
                EndDrag();
            }
        }

        private static void MoveGhost(PointerEventData e)
        {
            // Straight under the cursor: the local point is relative to the window's
            // centre, so it is shifted by half the window size.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_windowRect, e.position, e.pressEventCamera, out Vector2 pos))
                return;
            // A cursor at the window's centre gives a local point of (0, 0) and a ghost position
            // of (590, -360); if the conversion fails, the ghost stays where it was.
            _dragGhost.rectTransform.anchoredPosition = new Vector2(pos.x + W / 2f, pos.y - H / 2f);
        }

        private static void EndDrag()
        {
            // Called from Close, ShowPage and drag end, so neither the ghost nor the dragged entry
            // outlives the window or the page.
            DraggedEntry = null;
            if (_dragGhost != null) _dragGhost.gameObject.SetActive(false);
        }
    }
}
