/*
 * Builds the menu's UI pieces in code: rects, images, texts, buttons, frames, outlines, a scrollbar
 * and an input field. Every factory places its object from the parent's top-left corner with y
 * growing downward, gives it exactly the size asked for and puts it on the parent's layer. The
 * images and texts it makes catch no raycasts; callers turn that on where clicks must land. The
 * game's own look (the inventory's parchment frame, its slot sprite, its title font and its click
 * sound) is looked up under InventoryGui.instance when first needed, and every lookup falls back
 * to plain colours, the default font or silence when the game's GUI is not there.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Factories and style helpers shared by the menu, the HUD quick bar, the status line and the
    /// photo hint.
    /// </summary>
    internal static class UiKit
    {
        /// <summary>Accent for titles, values, slot numbers and selection outlines (#ffbe62).</summary>
        internal static readonly Color Gold = new Color(1f, 0.745f, 0.384f, 1f);
        internal static readonly Color GoldDim = new Color(0.72f, 0.58f, 0.36f, 1f);
        internal static readonly Color TextColor = new Color(0.93f, 0.89f, 0.80f, 1f);
        /// <summary>Hints, notes and the off state.</summary>
        internal static readonly Color TextDim = new Color(0.65f, 0.60f, 0.52f, 1f);
        /// <summary>The same red as the rich-text warnings (#e05a4f).</summary>
        internal static readonly Color Red = new Color(0.878f, 0.353f, 0.310f, 1f);
        /// <summary>Grid cells and icon boxes; the same family as the hotbar slots' own colours.</summary>
        internal static readonly Color SlotTint = new Color(0.55f, 0.45f, 0.32f, 1f);
        internal static readonly Color SlotHover = new Color(0.70f, 0.58f, 0.40f, 1f);

        private static readonly Color PanelColor = new Color(0.10f, 0.08f, 0.06f, 0.96f);
        private static readonly Color ButtonColor = new Color(0.24f, 0.18f, 0.12f, 0.95f);
        private static readonly Color ButtonSelected = new Color(0.55f, 0.38f, 0.16f, 1f);
        private static readonly Color FieldColor = new Color(0.02f, 0.015f, 0.01f, 0.9f);

        /// <summary>A slot sprite must be shared by at least this many sliced images, as a grid row's are.</summary>
        private const int MinSlots = 8;

        private static TMP_FontAsset _titleFont;
        private static TMP_FontAsset _bodyFont;
        private static Sprite _slotSprite;
        private static AudioSource _click;
        private static readonly Dictionary<string, Sprite> Tinted = new Dictionary<string, Sprite>();

        /// <summary>
        /// The game's title font: the font of the largest text in the inventory, or null (the
        /// default font) while no inventory exists. Found once, then kept.
        /// </summary>
        internal static TMP_FontAsset TitleFont
        {
            get
            {
                if (_titleFont == null)
                {
                    _titleFont = GameTexts().OrderByDescending(t => t.fontSize).Select(t => t.font).FirstOrDefault();
                }
                return _titleFont;
            }
        }

        /// <summary>The game's usual UI font: the one most of the inventory's texts use, or null.</summary>
        private static TMP_FontAsset BodyFont
        {
            get
            {
                if (_bodyFont == null)
                {
                    _bodyFont = GameTexts().GroupBy(t => t.font).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
                }
                return _bodyFont;
            }
        }

        /// <summary>The inventory panel the game's look is read from, or null.</summary>
        private static RectTransform InventoryRoot
        {
            get
            {
                InventoryGui gui = InventoryGui.instance;
                return gui != null ? gui.m_inventoryRoot : null;
            }
        }

        private static IEnumerable<TMP_Text> GameTexts()
        {
            RectTransform root = InventoryRoot;
            if (root == null) return Enumerable.Empty<TMP_Text>();
            return root.GetComponentsInChildren<TMP_Text>(true).Where(t => t.font != null);
        }

        private static IEnumerable<Image> SlicedImages()
        {
            RectTransform root = InventoryRoot;
            if (root == null) return Enumerable.Empty<Image>();
            return root.GetComponentsInChildren<Image>(true).Where(i => i.sprite != null && i.type == Image.Type.Sliced);
        }

        // =====================================================================
        // Factories
        // =====================================================================

        /// <summary>An empty rect (no Graphic) on the parent's layer, placed by <see cref="Place"/>.</summary>
        internal static RectTransform NewRect(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            Place(rt, pos, size);
            return rt;
        }

        /// <summary>A plain tinted image without a sprite that catches no raycasts.</summary>
        internal static Image NewImage(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
        {
            Image image = NewRect(name, parent, pos, size).gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// A rich text that catches no raycasts. A null font means the game's usual UI font, or
        /// TextMeshPro's default when the game has none to offer.
        /// </summary>
        internal static TextMeshProUGUI NewText(string name, Transform parent, Vector2 pos, Vector2 size, string text,
            float fontSize, Color color, TextAlignmentOptions alignment, bool wrap = false, TMP_FontAsset font = null)
        {
            TextMeshProUGUI label = NewRect(name, parent, pos, size).gameObject.AddComponent<TextMeshProUGUI>();
            if (font == null) font = BodyFont;
            if (font != null) label.font = font;
            label.richText = true;
            label.text = text;
            label.fontSize = fontSize;
            label.color = color;
            label.alignment = alignment;
            label.enableWordWrapping = wrap;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// A button whose image is its target graphic and whose one child text, stretched over it,
        /// is the label. It adds no listener and plays no sound: callers do both.
        /// </summary>
        internal static Button NewButton(string name, Transform parent, Vector2 pos, Vector2 size, string label, float fontSize = 16f)
        {
            Image image = NewImage(name, parent, pos, size, ButtonColor);
            image.raycastTarget = true;
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.highlightedColor = new Color(1f, 0.9f, 0.7f, 1f);
            colors.pressedColor = new Color(0.85f, 0.75f, 0.55f, 1f);
            button.colors = colors;
            // No keyboard navigation: the game's keys must not move a focus ring around the menu.
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            button.navigation = navigation;
            TextMeshProUGUI text = NewText("Label", image.transform, Vector2.zero, size, label, fontSize, TextColor,
                TextAlignmentOptions.Center);
            Stretch(text.rectTransform, 0f, 0f, 0f, 0f);
            return button;
        }

        /// <summary>A filled card with a thin gold border drawn inside its edges.</summary>
        internal static RectTransform NewFrame(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
        {
            Image image = NewImage(name, parent, pos, size, color);
            NewOutline(image.transform, size, new Color(GoldDim.r, GoldDim.g, GoldDim.b, 0.6f), 1.5f);
            return image.rectTransform;
        }

        /// <summary>A vertical scrollbar (bottom to top) with its sliding area and handle.</summary>
        internal static Scrollbar NewScrollbar(Transform parent, Vector2 pos, Vector2 size)
        {
            Image track = NewImage("Scrollbar", parent, pos, size, FieldColor);
            track.raycastTarget = true;
            RectTransform area = NewRect("SlidingArea", track.transform, Vector2.zero, size);
            Stretch(area, 3f, 3f, 3f, 3f);
            Image handle = NewImage("Handle", area, Vector2.zero, Vector2.zero, GoldDim);
            handle.raycastTarget = true;
            // The scrollbar moves the handle's anchors; the zero offsets make it fill them.
            Stretch(handle.rectTransform, 0f, 0f, 0f, 0f);
            Scrollbar bar = track.gameObject.AddComponent<Scrollbar>();
            bar.handleRect = handle.rectTransform;
            bar.targetGraphic = handle;
            bar.direction = Scrollbar.Direction.BottomToTop;
            Navigation navigation = bar.navigation;
            navigation.mode = Navigation.Mode.None;
            bar.navigation = navigation;
            return bar;
        }

        /// <summary>
        /// A one-line input field: a dark box, a clipped text area inside it, the typed text and a
        /// dimmed placeholder. Numbers are centred, other text starts on the left.
        /// </summary>
        internal static TMP_InputField NewInputField(string name, Transform parent, Vector2 pos, Vector2 size,
            string placeholder, TMP_InputField.ContentType contentType, float fontSize)
        {
            Image box = NewImage(name, parent, pos, size, FieldColor);
            box.raycastTarget = true;
            NewOutline(box.transform, size, new Color(GoldDim.r, GoldDim.g, GoldDim.b, 0.6f), 1f);
            // Assembled inactive, so the field's OnEnable runs once its parts are wired.
            box.gameObject.SetActive(false);
            RectTransform area = NewRect("TextArea", box.transform, Vector2.zero, size);
            Stretch(area, 8f, 2f, 8f, 2f);
            area.gameObject.AddComponent<RectMask2D>();
            TextAlignmentOptions alignment = contentType == TMP_InputField.ContentType.IntegerNumber
                ? TextAlignmentOptions.Center
                : TextAlignmentOptions.MidlineLeft;
            TextMeshProUGUI hint = NewText("Placeholder", area, Vector2.zero, size, placeholder, fontSize, TextDim, alignment);
            Stretch(hint.rectTransform, 0f, 0f, 0f, 0f);
            TextMeshProUGUI text = NewText("Text", area, Vector2.zero, size, string.Empty, fontSize, TextColor, alignment);
            Stretch(text.rectTransform, 0f, 0f, 0f, 0f);
            TMP_InputField field = box.gameObject.AddComponent<TMP_InputField>();
            field.targetGraphic = box;
            field.textViewport = area;
            field.textComponent = text;
            field.placeholder = hint;
            field.contentType = contentType;
            // The default caret is dark grey, invisible on the dark box.
            field.customCaretColor = true;
            field.caretColor = TextColor;
            Navigation navigation = field.navigation;
            navigation.mode = Navigation.Mode.None;
            field.navigation = navigation;
            box.gameObject.SetActive(true);
            return field;
        }

        /// <summary>
        /// A rectangle outline of four edges at the parent's origin; the edges are anchored to its
        /// sides and catch no raycasts. Returned as the GameObject callers toggle.
        /// </summary>
        internal static GameObject NewOutline(Transform parent, Vector2 size, Color color, float thickness)
        {
            RectTransform outline = NewRect("Outline", parent, Vector2.zero, size);
            Edge(outline, "Top", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, thickness), color);
            Edge(outline, "Bottom", new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, thickness), color);
            Edge(outline, "Left", new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(thickness, 0f), color);
            Edge(outline, "Right", new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(thickness, 0f), color);
            return outline.gameObject;
        }

        /// <summary>One edge along a side: the anchors span the side and the pivot sits on it.</summary>
        private static void Edge(Transform parent, string name, Vector2 min, Vector2 max, Vector2 size, Color color)
        {
            RectTransform rt = NewImage(name, parent, Vector2.zero, size, color).rectTransform;
            rt.anchorMin = min;
            rt.anchorMax = max;
            rt.pivot = (min + max) * 0.5f;
            rt.anchoredPosition = Vector2.zero;
        }

        /// <summary>A square of side <paramref name="size"/> turned 45°, centred on <paramref name="center"/>.</summary>
        internal static Image NewDiamond(Transform parent, Vector2 center, float size, Color color)
        {
            Image image = NewImage("Diamond", parent, center, new Vector2(size, size), color);
            // A centred pivot makes the position the centre and turns the square around it.
            image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            return image;
        }

        // =====================================================================
        // Helpers
        // =====================================================================

        /// <summary>
        /// Puts a rect at pos from its parent's top-left corner (y down) with sizeDelta = size.
        /// </summary>
        internal static void Place(RectTransform rt, Vector2 pos, Vector2 size)
        {
            var topLeft = new Vector2(0f, 1f);
            rt.anchorMin = topLeft;
            rt.anchorMax = topLeft;
            rt.pivot = topLeft;
            rt.anchoredPosition = new Vector2(pos.x, -pos.y);
            rt.sizeDelta = size;
        }

        /// <summary>Stretches a rect over its parent, inset by the given distances from each side.</summary>
        internal static void Stretch(RectTransform rt, float left, float top, float right, float bottom)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(1f, 1f);
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>Puts the rect's pivot on a world-space point; nothing is written when it is already there.</summary>
        internal static void MoveTo(RectTransform rt, Vector3 worldPosition)
        {
            if ((rt.position - worldPosition).sqrMagnitude > 1e-6f) rt.position = worldPosition;
        }

        /// <summary>Rewrites a button's label.</summary>
        internal static void SetLabel(Button button, string text)
        {
            if (button == null) return;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label == null) return;
            label.text = text;
        }

        /// <summary>The lasting "active" look of tabs and toggles: a gold fill and a gold label.</summary>
        internal static void SetSelected(Button button, bool selected)
        {
            if (button == null) return;
            Image image = button.GetComponent<Image>();
            if (image != null) image.color = selected ? ButtonSelected : ButtonColor;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.color = selected ? Gold : TextColor;
        }

        /// <summary>
        /// Gives an image the inventory's parchment frame, the largest sliced image of the
        /// inventory, with its sprite, colour and material; a plain dark panel without it.
        /// </summary>
        internal static void StylePanel(Image image)
        {
            if (image == null) return;
            Image frame = SlicedImages().OrderByDescending(i => i.rectTransform.rect.width * i.rectTransform.rect.height).FirstOrDefault();
            if (frame == null)
            {
                image.color = PanelColor;
                return;
            }
            image.sprite = frame.sprite;
            image.type = frame.type;
            image.color = frame.color;
            image.material = frame.material;
            image.pixelsPerUnitMultiplier = frame.pixelsPerUnitMultiplier;
        }

        /// <summary>
        /// The inventory's slot sprite (the sliced sprite that most of its images share, at least
        /// a grid row's worth), or null when there is none.
        /// </summary>
        internal static void GetSlotStyle(out Sprite sprite, out Image.Type type)
        {
            if (_slotSprite == null)
            {
                _slotSprite = SlicedImages().GroupBy(i => i.sprite).Where(g => g.Count() >= MinSlots)
                    .OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
            }
            sprite = _slotSprite;
            type = Image.Type.Sliced;
        }

        /// <summary>Plays the game's UI click, the first audio source with a clip under the inventory; silent without one.</summary>
        internal static void PlayClick()
        {
            if (_click == null)
            {
                InventoryGui gui = InventoryGui.instance;
                if (gui == null) return;
                _click = gui.GetComponentsInChildren<AudioSource>(true).FirstOrDefault(s => s.clip != null);
                if (_click == null) return;
            }
            if (_click.isActiveAndEnabled) _click.PlayOneShot(_click.clip);
        }

        /// <summary>
        /// A new sprite whose pixels are blended towards pixel × tint by amount (alpha kept); the
        /// source is left alone. Game icons can't be read directly, so the icon's part of its
        /// texture is copied through a render texture first. Copies are kept per source and tint.
        /// </summary>
        internal static Sprite TintSprite(Sprite source, Color tint, float amount)
        {
            if (source == null) return null;
            string key = source.GetInstanceID() + "|" + tint.r + "|" + tint.g + "|" + tint.b + "|" + amount;
            if (Tinted.TryGetValue(key, out Sprite cached) && cached != null) return cached;

            Texture2D texture = source.texture;
            Rect rect = source.textureRect;
            int width = Mathf.RoundToInt(rect.width);
            int height = Mathf.RoundToInt(rect.height);
            RenderTexture target = RenderTexture.GetTemporary(width, height, 0);
            // Scale and offset pick the icon's rectangle out of a shared atlas.
            Graphics.Blit(texture, target,
                new Vector2(rect.width / texture.width, rect.height / texture.height),
                new Vector2(rect.x / texture.width, rect.y / texture.height));
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = target;
            var copy = new Texture2D(width, height, TextureFormat.RGBA32, false);
            copy.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);

            Color[] pixels = copy.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                pixels[i] = new Color(
                    Mathf.Clamp01(Mathf.Lerp(c.r, c.r * tint.r, amount)),
                    Mathf.Clamp01(Mathf.Lerp(c.g, c.g * tint.g, amount)),
                    Mathf.Clamp01(Mathf.Lerp(c.b, c.b * tint.b, amount)),
                    c.a);
            }
            copy.SetPixels(pixels);
            copy.Apply(false, true);
            Sprite tinted = Sprite.Create(copy, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f),
                source.pixelsPerUnit, 0, SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, 0f));
            tinted.name = source.name + "_tinted";
            Tinted[key] = tinted;
            return tinted;
        }
    }
}
