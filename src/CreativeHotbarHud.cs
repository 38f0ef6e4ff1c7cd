/*
 * Draws an eight-slot shortcut bar and a line of key hints on the game HUD while the creative
 * hammer is equipped and the menu is allowed. Update is meant to run every frame: it hides both
 * objects when a condition fails, rebuilds them under the current HUD root when that root changes,
 * and moves the hint line each frame. Build creates the slots and fills three lists (icons, name
 * labels, highlight outlines) indexed by slot. Refresh then fills those lists from the hotbar in
 * UserData and from the catalog. SetActive records the selected slot and redraws, so only that
 * slot shows its outline.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Barre de raccourcis 1-8 : affiche les entrées de la hotbar du menu créatif.
    /// Affichée tant que le marteau créatif est équipé.
    /// </summary>
    internal static class CreativeHotbarHud
    {
        /// <summary>
        /// Slot width and height in HUD units; with Gap the bar is 8 × 50 + 7 × 6 = 442 wide.
        /// </summary>
        private const float SlotSize = 50f;
        private const float Gap = 6f;
        private static GameObject _root;
        /// <summary>
        /// Compared with the current HUD root on every visible frame; a mismatch means the HUD was
        /// replaced, so Build must run again.
        /// </summary>
        private static Transform _builtUnder;   // rootObject du HUD de la scène courante
        /// <summary>
        /// Icons, Names and Highlights are filled together in Build, one element per slot, so index
        /// i is the same slot in all three; Refresh relies on their equal length.
        /// </summary>
        private static readonly List<Image> Icons = new List<Image>();
        private static readonly List<TextMeshProUGUI> Names = new List<TextMeshProUGUI>();
        private static readonly List<GameObject> Highlights = new List<GameObject>();
        /// <summary>
        /// Selected slot index; -1 matches no slot, so no outline shows.
        /// </summary>
        private static int _active = -1;

        /// <summary>
        /// Scratch buffer reused by GetWorldCorners to avoid an allocation every frame; Unity fills
        /// it as bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        private readonly static Vector3[] Corners = new Vector3[4];

        // Ligne de raccourcis clavier affichée près de la barre d'actions.
        private static TextMeshProUGUI _hints;
        private const float HintsFontSize = 19f;
        /// <summary>
        /// Placed between hint groups in HintsText; it relies on TextMeshPro rich-text tags.
        /// </summary>
        private const string Sep = "   <color=#7d7a72>•</color>   ";

        /// <summary>
        /// Any int is accepted; a value outside 0-7 leaves every highlight off after Refresh.
        /// </summary>
        internal static void SetActive(int slot)
        {
            _active = slot;
            Refresh();
        }

        internal static void Update()
        {
            // Every condition must hold; the hide branch only touches objects already built, so it
            // never needs Hud.instance.
            bool show = Player.m_localPlayer != null
                && CreativeHammer.IsEquippedByLocalPlayer()
                && Access.MenuAllowed
                && !InventoryGui.IsVisible()
                && !Minimap.IsOpen()
                && Hud.instance != null;

            if (!show)
            {
                // SetActive is only called when the state would change, so hidden frames cost
                // almost nothing.
                if (_root != null && _root.activeSelf) _root.SetActive(false);
                if (_hints != null && _hints.gameObject.activeSelf) _hints.gameObject.SetActive(false);
                return;
            }

            // Rootobject recréé entre les scènes : le HUD doit vivre sous le nouveau.
            if (_root == null || _builtUnder != Hud.instance.m_rootObject.transform) Build();
            // Refresh runs each time the bar becomes visible again, so hotbar changes made while
            // it was hidden show up.
            if (_root != null && !_root.activeSelf)
            {
                _root.SetActive(true);
                // _hints is assumed non-null here because Build always creates it together with
                // _root.
                _hints.gameObject.SetActive(true);
                Refresh();
            }
            // Runs every frame because the build-selection icons can appear, vanish or move.
            PlaceHints();
        }

        /// <summary>
        /// Place la ligne de raccourcis à mi-hauteur entre la barre de stamina secondaire et les icônes
        /// de sélection de construction ; à défaut, juste au-dessus de la barre de raccourcis.
        /// </summary>
        private static void PlaceHints()
        {
            if (_hints == null) return;
            Hud h = Hud.instance;
            RectTransform rt = _hints.rectTransform;
            RectTransform bar = h.m_staminaBar2Root;
            RectTransform buildIcons = h.m_buildSelection != null ? h.m_buildSelection.rectTransform : null;
            // Fallback when either target is missing or the build icons are hidden: 90 units above
            // the bar's pivot, scaled by the root's world scale so the gap holds at any canvas
            // scale.
            if (bar == null || buildIcons == null || !buildIcons.gameObject.activeInHierarchy)
            {
                UiKit.MoveTo(rt, _root.transform.position + new Vector3(0f, 90f * _root.transform.lossyScale.y, 0f));
                return;
            }
            bar.GetWorldCorners(Corners);
            // barBottom takes the y of the stamina bar's bottom-left corner; x is the midpoint of
            // bottom-left and top-right, the bar's horizontal centre.
            float barBottom = Corners[0].y;
            float x = (Corners[0].x + Corners[2].x) * 0.5f;
            buildIcons.GetWorldCorners(Corners);
            float iconsTop = Corners[1].y; // coin haut-gauche des icônes
            // The line is centred halfway between the two heights: with 200 and 140 it sits at y =
            // 170, in the bar's z plane.
            UiKit.MoveTo(rt, new Vector3(x, (barBottom + iconsTop) * 0.5f, bar.position.z));
        }

        /// <summary>Recharge les icônes et surbrillances depuis la hotbar courante.</summary>
        internal static void Refresh()
        {
            // Nothing to fill before the first Build.
            if (_root == null) return;
            // The hint text is rebuilt too, so rebound keys or changed undo/redo settings appear
            // on the next refresh.
            if (_hints != null) _hints.text = HintsText();
            for (int i = 0; i < Icons.Count; i++)
            {
                string id = UserData.GetHotbar(i);
                CatalogEntry entry = CreativeCatalog.Find(id);
                Sprite icon = entry != null ? entry.Icon : null;
                Icons[i].sprite = icon;
                Icons[i].enabled = icon != null;
                // A null id shows nothing; with an icon the label stays empty; without one it
                // shows the catalog's display name, or the raw id when the catalog has no entry
                // for it.
                Names[i].text = id == null ? string.Empty : (icon == null ? (entry != null ? entry.DisplayName : id) : string.Empty);
                Highlights[i].SetActive(i == _active);
            }
        }

        /// <summary>Les raccourcis suivent les touches du jeu, où qu'elles soient liées.</summary>
        private static string HintsText()
        {
            // Uses the key the game reports for the action, or a localized mouse-button label when
            // none is reported.
            string build = BoundKey("BuildMenu", Lang.Get("key_right_click"));
            string remove = BoundKey("Remove", Lang.Get("key_middle_click"));
            // Undo and redo come from the plugin's config with a Ctrl+ prefix, giving "Ctrl+Z /
            // Ctrl+Y" with the default keys.
            string undoRedo = "Ctrl+" + CreativeMenuPlugin.UndoKey.Value + " / Ctrl+" + CreativeMenuPlugin.RedoKey.Value;
            return Key(build) + " " + Lang.Get("hint_menu") + Sep
                + Key(remove) + " " + Lang.Get("hint_remove") + Sep
                + Key(undoRedo) + " " + Lang.Get("hint_undo") + Sep
                + Key("1-8") + " " + Lang.Get("hint_hotbar");
        }

        /// <summary>Touche entre crochets, en or.</summary>
        private static string Key(string key)
        {
            return "<color=#ffbe62>[" + key + "]</color>";
        }

        /// <summary>Nom d'affichage de la touche liée à une action, ou le texte de repli.</summary>
        private static string BoundKey(string action, string fallback)
        {
            // With no Localization instance, or an empty result, the fallback text is returned.
            string shown = Localization.instance != null ? Localization.instance.GetBoundKeyString(action, true) : string.Empty;
            return string.IsNullOrEmpty(shown) ? fallback : shown;
        }

        private static void Build()
        {
            // The old bar is destroyed and the lists cleared before refilling, so no list keeps
            // objects from a destroyed bar.
            if (_root != null) Object.Destroy(_root);
            Icons.Clear();
            Names.Clear();
            Highlights.Clear();
            Transform parent = Hud.instance.m_rootObject.transform;
            _builtUnder = parent;

            float width = SlotSize * 8f + Gap * 7f;
            GameObject rootGo = new GameObject("CreativeHotbarHud", typeof(RectTransform));
            RectTransform rootRt = rootGo.GetComponent<RectTransform>();
            rootRt.SetParent(parent, false);
            // Anchored at bottom centre with a bottom pivot: the bar is centred horizontally and
            // its bottom edge sits 120 units above the HUD root's bottom.
            rootRt.anchorMin = rootRt.anchorMax = new Vector2(0.5f, 0f);
            rootRt.pivot = new Vector2(0.5f, 0f);
            rootRt.sizeDelta = new Vector2(width, SlotSize);
            rootRt.anchoredPosition = new Vector2(0f, 120f);

            // Ligne de raccourcis recréée sous le nouveau parent.
            if (_hints != null) Object.Destroy(_hints.gameObject);
            _hints = UiKit.NewText("CreativeHints", parent, Vector2.zero, new Vector2(1100f, 30f),
                HintsText(), HintsFontSize, UiKit.TextColor, TextAlignmentOptions.Center);
            // Pivot et ancres centrés : la position est ensuite fixée par PlaceHints.
            RectTransform hintsRt = _hints.rectTransform;
            // Centred pivot and anchors make the positions set by PlaceHints refer to the line's
            // centre.
            hintsRt.anchorMin = hintsRt.anchorMax = new Vector2(0.5f, 0.5f);
            hintsRt.pivot = new Vector2(0.5f, 0.5f);
            // Léger liseré sombre pour la lisibilité sur un fond clair.
            _hints.outlineWidth = 0.2f;
            _hints.outlineColor = new Color32(0, 0, 0, 220);

            Sprite slotSprite;
            Image.Type slotType;
            // When no slot sprite is returned, slots keep the plain tinted image.
            UiKit.GetSlotStyle(out slotSprite, out slotType);
            for (int i = 0; i < 8; i++)
            {
                // Slot i is offset by i × (50 + 6); slot 8 starts at 392 and ends at 442, exactly
                // the bar width.
                Image slot = UiKit.NewImage("Slot" + (i + 1), rootRt,
                    new Vector2(i * (SlotSize + Gap), 0f), new Vector2(SlotSize, SlotSize),
                    new Color(0.55f, 0.45f, 0.32f, 0.9f));
                if (slotSprite != null) { slot.sprite = slotSprite; slot.type = slotType; }
                // Icône de l'entrée, ou à défaut son nom affiché au centre.
                Image icon = UiKit.NewImage("Icon", slot.transform,
                    new Vector2(6f, 6f), new Vector2(38f, 38f), Color.white);
                icon.preserveAspect = true;
                Icons.Add(icon);
                Names.Add(UiKit.NewText("Name", slot.transform,
                    new Vector2(2f, 2f), new Vector2(SlotSize - 4f, SlotSize - 4f),
                    string.Empty, 9f, UiKit.TextColor, TextAlignmentOptions.Center, true));
                TextMeshProUGUI txt = UiKit.NewText("Number", slot.transform,
                    new Vector2(3f, 33f), new Vector2(16f, 15f), (i + 1).ToString(), 12f, UiKit.Gold, TextAlignmentOptions.BottomLeft);
                txt.fontStyle = FontStyles.Bold;
                Highlights.Add(UiKit.NewOutline(slot.transform, new Vector2(SlotSize, SlotSize), UiKit.Gold, 2.5f));
            }

            // _root is assigned only once every slot exists, so the following Refresh sees full
            // lists.
            _root = rootGo;
            Refresh();
        }
    }
}
