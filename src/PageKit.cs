/*
 * Builds the controls of the menu's pages on top of UiKit and UiControls, keeping every page on
 * one shared grid of fixed positions. NewPage makes a page and Card places a card in one of its
 * columns. Rows are then added at y offsets the caller chooses, while the list helpers advance a
 * ref y themselves. Positions are measured from a card's left edge and y grows downward. Widths
 * are derived from Inner, and click handlers play the UI click before running the caller's action.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Shared layout of the menu pages (player, world): card columns with their titles,
    /// rows, switches, sliders, buttons and a footer.
    /// </summary>
    internal static class PageKit
    {
        /// <summary>
        /// Cards start 72 below the page top and are 592 tall, so they end at 664, just above the
        /// footer that NewPage places at 672.
        /// </summary>
        internal const float CardTop = 72f;
        internal const float CardH = 592f;
        internal const float CardW = 368f;
        /// <summary>
        /// The column step is CardW + CardGap = 386, so CardX gives 20, 406 and 792 for the first
        /// three columns.
        /// </summary>
        internal const float CardGap = 18f;
        /// <summary>Card columns: shifted right so the frame decoration keeps its gap on the left.</summary>
        internal static float CardX(int index) => 20f + index * (CardW + CardGap);
        /// <summary>
        /// Rows in the list helpers are 40 high, so this 44 step leaves a gap of 4 between them.
        /// </summary>
        internal const float RowH = 44f;
        /// <summary>
        /// Inner is 365. Most widths below subtract 32 from it (16 of margin on each side), giving
        /// 333.
        /// </summary>
        internal static float Inner => CardW - 3f;              // usable width

        internal static RectTransform NewPage(string name, Transform window, float width, float height, string footer)
        {
            var page = UiKit.NewRect(name, window, Vector2.zero, new Vector2(width, height));
            UiKit.NewText("Footer", page, new Vector2(20f, 672f), new Vector2(width - 40f, 28f),
                footer, 15f, UiKit.TextDim, TextAlignmentOptions.Center, false);
            return page;
        }

        /// <summary>A gilded card column with its title and a thin gold rule.</summary>
        internal static RectTransform Card(Transform page, string name, int index, string title)
        {
            var card = UiKit.NewFrame(name, page, new Vector2(CardX(index), CardTop), new Vector2(CardW, CardH),
                new Color(0.04f, 0.03f, 0.02f, 0.88f));
            UiKit.NewText("Title", card, new Vector2(16f, 10f), new Vector2(336f, 32f),
                title, 22f, UiKit.Gold, TextAlignmentOptions.Left, false, UiKit.TitleFont);
            // The rule sits at 48, just below the 32-high title that starts at 10.
            Separator(card, 48f);
            return card;
        }

        internal static void Separator(Transform parent, float y)
        {
            UiKit.NewImage("Separator", parent, new Vector2(16f, y), new Vector2(CardW - 35f, 1f),
                new Color(UiKit.GoldDim.r, UiKit.GoldDim.g, UiKit.GoldDim.b, 0.45f));
        }

        internal static TextMeshProUGUI Heading(Transform card, string name, float y, string text)
        {
            return UiKit.NewText(name, card, new Vector2(16f, y), new Vector2(Inner - 32f, 26f), text,
                19f, UiKit.TextColor, TextAlignmentOptions.Left, false);
        }

        internal static TextMeshProUGUI Note(Transform card, string name, float y, float height, string text)
        {
            return UiKit.NewText(name, card, new Vector2(16f, y), new Vector2(Inner - 32f, height), text,
                13f, UiKit.TextDim, TextAlignmentOptions.TopLeft, true);
        }

        /// <summary>Title, one line of text and an On/Off button; the text takes two lines.</summary>
        internal static UiSwitch SwitchRow(Transform card, string name, float y, string title, string description, System.Action<bool> changed)
        {
            UiKit.NewText(name + "Title", card, new Vector2(16f, y), new Vector2(Inner - 112f, 28f), title,
                19f, UiKit.TextColor, TextAlignmentOptions.Left, false);
            // The description starts 30 below the title and is 46 high, room for two wrapped lines
            // at 13 points.
            UiKit.NewText(name + "Desc", card, new Vector2(16f, y + 30f), new Vector2(Inner - 112f, 46f), description,
                13f, UiKit.TextDim, TextAlignmentOptions.TopLeft, true);
            // The title and description stop at 269 (16 + 253) and the switch starts at 283, so
            // the text never runs under it.
            return UiControls.NewSwitch(name + "Switch", card, new Vector2(Inner - 82f, y + 2f), changed);
        }

        /// <summary>A label with its current value on the right, a slider below.</summary>
        internal static TextMeshProUGUI SliderRow(Transform card, string name, float y, string label,
            float min, float max, float value, System.Action<float> changed, out Slider slider)
        {
            UiKit.NewText(name + "Label", card, new Vector2(16f, y), new Vector2(Inner - 150f, 26f), label,
                16f, UiKit.TextColor, TextAlignmentOptions.Left, false);
            // Created empty; the caller fills the returned text with the current value.
            var valueText = UiKit.NewText(name + "Value", card, new Vector2(Inner - 136f, y), new Vector2(120f, 26f), string.Empty,
                16f, UiKit.Gold, TextAlignmentOptions.Right, false);
            slider = UiControls.NewSlider(name, card, new Vector2(16f, y + 32f), new Vector2(Inner - 32f, 22f), min, max, value, changed);
            return valueText;
        }

        /// <summary>Two side-by-side buttons filling the card width.</summary>
        internal static void TwoButtons(Transform card, float y, string left, System.Action onLeft, string right, System.Action onRight,
            out Button leftButton, out Button rightButton)
        {
            // (365 − 32 − 6) / 2 = 163.5 per button: the left one spans 16 to 179.5 and the right
            // one 185.5 to 349, with a gap of 6.
            var width = (Inner - 32f - 6f) / 2f;
            leftButton = UiKit.NewButton("Left", card, new Vector2(16f, y), new Vector2(width, 36f), left);
            leftButton.onClick.AddListener(() => { UiKit.PlayClick(); onLeft(); });
            rightButton = UiKit.NewButton("Right", card, new Vector2(16f + width + 6f, y), new Vector2(width, 36f), right);
            rightButton.onClick.AddListener(() => { UiKit.PlayClick(); onRight(); });
        }

        /// <summary>One row of a list, stretched to its parent's width; moves y on to the next row.</summary>
        internal static Button ListButton(RectTransform content, string label, Sprite icon, ref float y, System.Action clicked)
        {
            // Before layout has run, the content rect can be 0 wide; 311 (Inner − 54) is then used
            // for the first size.
            var width = content.rect.width > 0f ? content.rect.width : Inner - 54f;
            var button = UiKit.NewButton("Item", content, new Vector2(4f, y), new Vector2(width - 8f, 40f), label);
            var rt = button.GetComponent<RectTransform>();
            // With the right anchor on the parent's right edge, a sizeDelta of −8 sizes the row
            // from the parent rather than from the width computed above.
            rt.anchorMax = new Vector2(1f, 1f);
            rt.sizeDelta = new Vector2(-8f, 40f);
            var inset = 12f;
            if (icon != null)
            {
                var image = UiKit.NewImage("Icon", button.transform, new Vector2(6f, 4f), new Vector2(32f, 32f), Color.white);
                image.sprite = icon;
                image.preserveAspect = true;
                // 46 = 6 of left offset + 32 of icon + 8 of space, so the label starts just after
                // the icon; without an icon it starts at 12.
                inset = 46f;
            }
            // The menu button's labels are centred: line them up next to the icon, like a favourites row.
            foreach (var text in button.GetComponentsInChildren<TMP_Text>(true))
            {
                text.alignment = TextAlignmentOptions.Left;
                text.margin = new Vector4(inset, 0f, 8f, 0f);
            }
            button.onClick.AddListener(() => { UiKit.PlayClick(); clicked(); });
            y += RowH;
            return button;
        }

        /// <summary>A list row with its name and its On/Off button aligned on the right; moves y on to the next row.</summary>
        internal static UiSwitch ListSwitch(RectTransform content, string label, Sprite icon, ref float y, System.Action<bool> changed)
        {
            var row = UiKit.NewRect("Row", content, new Vector2(4f, y), new Vector2(0f, 40f));
            row.anchorMax = new Vector2(1f, 1f);
            row.sizeDelta = new Vector2(-8f, 40f);
            var inset = 8f;
            if (icon != null)
            {
                var image = UiKit.NewImage("Icon", row, new Vector2(4f, 4f), new Vector2(32f, 32f), Color.white);
                image.sprite = icon;
                image.preserveAspect = true;
                // With an icon the name starts at 44 (4 + 32 + 8), reusing RowH; without one it
                // starts at 8.
                inset = RowH;
            }
            var nameRect = UiKit.NewText("Name", row, new Vector2(inset, 0f), new Vector2(0f, 40f), label,
                15f, UiKit.TextColor, TextAlignmentOptions.Left, false).rectTransform;
            nameRect.anchorMax = new Vector2(1f, 1f);
            // The name stretches with the row but stops 80 short of its right edge, leaving room
            // for the switch.
            nameRect.sizeDelta = new Vector2(-inset - 80f, 40f);
            var toggle = UiControls.NewSwitch("Switch", row, Vector2.zero, changed);
            var rt = toggle.GetComponent<RectTransform>();
            var corner = new Vector2(1f, 1f);
            rt.anchorMax = corner;
            rt.anchorMin = corner;
            // Anchor and pivot both sit on the top-right corner, so the offset places the switch 4
            // from the right and 5 below the top of the 40-high row.
            rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(-4f, -5f);
            y += RowH;
            return toggle;
        }

        /// <summary>A message in the Valheim HUD (top-left).</summary>
        internal static void Message(string text)
        {
            // Nothing is shown when there is no local player.
            if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text);
        }

        /// <summary>"CopperOre" -> "Copper Ore"; the rarely written acronyms stay untouched.</summary>
        internal static string Pretty(string name)
        {
            var sb = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // Underscores become spaces: 'wood_pole' gives 'Wood pole'.
                if (c == '_') { sb.Append(' '); continue; }
                // A space goes only between a lowercase letter and a following uppercase one, so
                // runs of capitals stay joined: 'CopperOre' becomes 'Copper Ore' and 'HTTPServer'
                // stays as is.
                if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1])) sb.Append(' ');
                // Only the first character is capitalised; the rest keep their case.
                sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }

        /// <summary>Enables/disables the interactions of a block (and fades it).</summary>
        internal static void SetEnabled(CanvasGroup group, bool enabled)
        {
            if (group == null) return;
            group.interactable = enabled;
            // With raycast blocking off, clicks pass through the faded block, and an alpha of 0.4
            // shows it is unavailable.
            group.blocksRaycasts = enabled;
            group.alpha = enabled ? 1f : 0.4f;
        }
    }
}
