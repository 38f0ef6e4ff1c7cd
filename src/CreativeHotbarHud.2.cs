/*
 * Draws an eight-slot shortcut bar and a one-line key hint strip on the game HUD while the local
 * player holds the creative hammer and may use the menu. Update runs every frame. It hides both
 * objects when any condition fails. Otherwise it builds them under the HUD root if they are
 * missing or that root has changed, shows them and moves the hints. Build creates the objects and
 * fills parallel per-slot lists of icons, names and highlights, which Refresh then rewrites from
 * the saved hotbar and the active slot.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Rappel persistant des raccourcis, dans le HUD de jeu du marteau (pas dans
    /// l'écran créatif, et donc visible hors inventaire) :
    ///   - barre centrale de huit cases (icône, ou nom à défaut d'icône), avec
    ///     la case active en surbrillance ;
    ///   - "[clic droit] Menu Pièces   •   …   •   [1-8] Raccourcis" placé entre la
    ///     barre d'endurance et l'indicateur de construction du jeu. Fallback :
    ///     au-dessus de la barre si l'indicateur est masqué.
    /// Construit de zéro, ancré sur le rootObject du HUD, reconstruit si l'interface
    /// du jeu a été recréée.
    /// </summary>
    internal static class CreativeHotbarHud
    {
        /// <summary>
        /// These two values set every slot offset and the row width: slot i sits at i × 56, so slot
        /// 8 starts at 392 and ends at 442.
        /// </summary>
        private const float SlotSize = 50f;
        private const float Gap = 6f;

        /// <summary>
        /// Build fills these three lists in slot order, and Refresh relies on index i meaning the
        /// same slot in all of them.
        /// </summary>
        private static readonly List<Image> Icons = new List<Image>();
        private static readonly List<TextMeshProUGUI> Names = new List<TextMeshProUGUI>();
        private static readonly List<GameObject> Highlights = new List<GameObject>();
        private static GameObject _root;
        /// <summary>
        /// Holds the HUD root the objects were created under; a different root means the game UI
        /// was recreated, so the bar must be rebuilt.
        /// </summary>
        private static Transform _builtUnder;
        /// <summary>
        /// Holds the selected slot; the value -1 highlights nothing.
        /// </summary>
        private static int _active = -1;
        private static TextMeshProUGUI _hints;
        /// <summary>
        /// This shared buffer is reused for every GetWorldCorners call, so the per-frame placement
        /// allocates no new array.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];

        // Taille dédiée des libellés d'aide.
        private const float HintsFontSize = 19f;
        // Séparateur décoratif discret entre les éléments des libellés d'aide.
        private const string Sep = "   <color=#7d7a72>•</color>   ";

        /// <summary>
        /// The slot is stored even before the bar exists; Refresh then does nothing, and the value
        /// takes effect when Build calls Refresh.
        /// </summary>
        internal static void SetActive(int slot)
        {
            _active = slot;
            Refresh();
        }

        /// <summary>Affiche le HUD quand on tient le Marteau Créatif, le masque sinon.</summary>
        internal static void Update()
        {
            // When any check fails, both objects are hidden but not destroyed, so showing them
            // again needs no rebuild.
            if (Player.m_localPlayer == null || !CreativeHammer.IsEquippedByLocalPlayer()
                || !Access.MenuAllowed || InventoryGui.IsVisible() || Hud.instance == null)
            {
                if (_root != null && _root.activeSelf) _root.SetActive(false);
                if (_hints != null && _hints.gameObject.activeSelf) _hints.gameObject.SetActive(false);
                return;
            }

            // Refresh runs only on the switch from hidden to shown, not every frame; a fresh Build
            // has already refreshed once.
            if (_root == null || _builtUnder != Hud.instance.m_rootObject.transform) Build();
            if (_root != null && !_root.activeSelf)
            {
                _root.SetActive(true);
                _hints.gameObject.SetActive(true);
                Refresh();
            }
            // Placement is redone every frame because the stamina bar and the build indicator can
            // move or hide.
            PlaceHints();
        }

        /// <summary>Place les libellés à mi-chemin entre le bas de la barre d'endurance
        /// et le haut de l'indicateur de construction, à chaque image.</summary>
        private static void PlaceHints()
        {
            if (_hints == null) return;
            Hud hud = Hud.instance;
            RectTransform t = _hints.rectTransform;
            RectTransform rt = hud.m_staminaBar2Root;
            // Indicateur de construction du jeu (symboles bouclier/maillet au centre bas) :
            // les libellés s'y alignent pour suivre sa position exacte. Fallback au-dessus
            // de la barre si l'indicateur est masqué.
            RectTransform ind = hud.m_buildSelection != null ? hud.m_buildSelection.rectTransform : null;
            if (rt == null || ind == null || !ind.gameObject.activeInHierarchy)
            {
                // In the fallback the hints sit 90 reference units above the bar's bottom pivot,
                // scaled by the root's world scale so the gap stays proportional at any UI scale.
                t.position = _root.transform.position
                    + new Vector3(0f, 90f * _root.transform.lossyScale.y, 0f);
                return;
            }
            // GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
            // bottom-right, so index 0 gives the bottom edge and indices 0 and 2 give the
            // horizontal span.
            rt.GetWorldCorners(Corners);
            float bottom = Corners[0].y; // bas de la barre d'endurance (repère y monde)
            float centerX = (Corners[0].x + Corners[2].x) * 0.5f;
            // This call overwrites the shared buffer, so the stamina bar values must be read
            // before it.
            ind.GetWorldCorners(Corners);
            float top = Corners[1].y;    // haut de l'indicateur
            // For example, a bar bottom at y 200 and an indicator top at y 140 place the hints'
            // centre at y 170, with z taken from the stamina bar.
            t.position = new Vector3(centerX, (bottom + top) * 0.5f, rt.position.z);
        }

        internal static void Refresh()
        {
            if (_root == null) return;
            // Les touches affichées peuvent avoir changé : on régénère le texte.
            if (_hints != null) _hints.text = HintsText();
            for (int i = 0; i < Icons.Count; i++)
            {
                // When Find returns no entry, the icon is hidden; a null item leaves the name
                // blank, and an unknown id is shown as its raw text.
                string item = UserData.GetHotbar(i);
                CatalogEntry entry = CreativeCatalog.Find(item);
                Sprite sprite = entry != null ? entry.Icon : null;
                Icons[i].sprite = sprite;
                Icons[i].enabled = sprite != null;
                // Nom affiché seulement quand l'objet assigné n'a pas d'icône.
                Names[i].text = item != null && sprite == null
                    ? (entry != null ? entry.DisplayName : item) : string.Empty;
                // Only the slot equal to _active shows its outline.
                Highlights[i].SetActive(i == _active);
            }
        }

        private static string HintsText()
        {
            // The game's bound key strings are preferred, and the localized mouse button names are
            // used when no binding string is available.
            string build = BoundKey("BuildMenu", Lang.Get("key_right_click"));
            string remove = BoundKey("Remove", Lang.Get("key_middle_click"));
            // Undo and redo always show the Ctrl modifier with the configured key names, so a
            // changed setting appears at the next Refresh.
            string undo = "Ctrl+" + CreativeMenuPlugin.UndoKey.Value + " / Ctrl+" + CreativeMenuPlugin.RedoKey.Value;
            return Key(build) + " " + Lang.Get("hint_menu") + Sep
                + Key(remove) + " " + Lang.Get("hint_remove") + Sep
                + Key(undo) + " " + Lang.Get("hint_undo") + Sep
                + Key("1-8") + " " + Lang.Get("hint_hotbar");
        }

        private static string Key(string key)
        {
            return "<color=#ffbe62>[" + key + "]</color>";
        }

        /// <summary>
        /// Returns the fallback when Localization is not yet ready or the game gives an empty
        /// string for the action.
        /// </summary>
        private static string BoundKey(string action, string fallback)
        {
            string key = Localization.instance != null
                ? Localization.instance.GetBoundKeyString(action, true) : string.Empty;
            return string.IsNullOrEmpty(key) ? fallback : key;
        }

        private static void Build()
        {
            // Destroying the old root and clearing the lists makes the new slots start at index 0,
            // with no references left to destroyed images.
            if (_root != null) Object.Destroy(_root);
            Icons.Clear();
            Names.Clear();
            Highlights.Clear();

            Transform under = Hud.instance.m_rootObject.transform;
            _builtUnder = under;
            // Largeur de la rangée : huit cases et leurs espacements, centrée en bas de l'écran.
            float width = 442f;

            GameObject go = new GameObject("CreativeHotbarHud", typeof(RectTransform));
            RectTransform root = go.GetComponent<RectTransform>();
            root.SetParent(under, false);
            // Anchor and pivot at the bottom centre put the row's bottom edge 120 units above the
            // screen bottom, centred horizontally.
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 0f);
            root.pivot = new Vector2(0.5f, 0f);
            root.sizeDelta = new Vector2(width, SlotSize);
            root.anchoredPosition = new Vector2(0f, 120f);

            // Libellés d'aide : objet indépendant des cases, rattaché directement au HUD.
            if (_hints != null) Object.Destroy(_hints.gameObject);
            _hints = UiKit.NewText("CreativeHints", under, Vector2.zero,
                new Vector2(1100f, 30f), HintsText(), HintsFontSize,
                UiKit.TextColor, TextAlignmentOptions.Center);
            RectTransform ht = _hints.rectTransform;
            // Position mise à jour par PlaceHints() à chaque image.
            ht.pivot = ht.anchorMin = ht.anchorMax = new Vector2(0.5f, 0.5f);
            _hints.outlineWidth = 0.2f;
            _hints.outlineColor = new Color32(0, 0, 0, 220);

            Sprite box;
            Image.Type boxType;
            // GetSlotStyle may return no sprite; the slots then keep their plain tinted colour.
            UiKit.GetSlotStyle(out box, out boxType);

            // Each pass adds exactly one entry to each of the three lists, so they always stay the
            // same length.
            for (int i = 0; i < 8; i++)
            {
                Image slot = UiKit.NewImage("Slot" + (i + 1), root,
                    new Vector2(i * (SlotSize + Gap), 0f), new Vector2(SlotSize, SlotSize),
                    new Color(0.55f, 0.45f, 0.32f, 0.9f));
                if (box != null) { slot.sprite = box; slot.type = boxType; }

                // With a 6-unit inset and a size of 38, the icon leaves a 6-unit margin inside the
                // 50-unit slot: 6 + 38 + 6 = 50.
                Image icon = UiKit.NewImage("Icon", slot.transform,
                    new Vector2(6f, 6f), new Vector2(38f, 38f), Color.white);
                icon.preserveAspect = true;
                Icons.Add(icon);
                Names.Add(UiKit.NewText("Name", slot.transform, new Vector2(2f, 2f),
                    new Vector2(46f, 46f), string.Empty, 9f, UiKit.TextColor, TextAlignmentOptions.Center, true));

                // The gold slot number matches the 1-8 shortcut key for the slot.
                TextMeshProUGUI lbl = UiKit.NewText("Number", slot.transform, new Vector2(3f, 33f),
                    new Vector2(16f, 15f), (i + 1).ToString(), 12f, UiKit.Gold, TextAlignmentOptions.BottomLeft);
                lbl.fontStyle = FontStyles.Bold;

                Highlights.Add(UiKit.NewOutline(slot.transform, new Vector2(SlotSize, SlotSize), UiKit.Gold, 2.5f));
            }

            // _root is assigned only after all the children exist, and Refresh then fills in their
            // contents.
            _root = go;
            Refresh();
        }
    }
}
