/*
 * Keeps a small text label just below the minimap's small view that lists five player toggles,
 * each coloured as on or off. Update must be called every frame: it hides the label when the
 * minimap or setting is missing, builds it again whenever the small-map root changes, and mirrors
 * the minimap's visibility. Each frame it moves the label to the map's bottom edge, but rewrites
 * the text only when the toggle bitmask differs from the stored one. All state is static and
 * shared between calls: the label, its anchor, the last mask and a reused corner buffer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

/// <summary>
/// Прозрачная надпись под миникартой со списком включённых опасных кнопок.
/// Живёт под самой миникартой, а не под меню: показывает состояние, пока меню закрыто,
/// и по M убирается вместе с ней.
/// </summary>
internal static class StatusHud
{
    private const float Margin = 8f;
    private const string On = "#7CD65A";
    private const string Off = "#E05A4A";

    private static TextMeshProUGUI? _text;
    private static RectTransform? _anchor;
    /// <summary>
    /// -1 matches no real mask, since masks run from 0 to 31, so the first Update after Build
    /// always writes the text.
    /// </summary>
    private static int _shownState = -1;
    /// <summary>
    /// Filled by GetWorldCorners each frame instead of allocating a new array.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];

    internal static void Update()
    {
        Minimap? map = Minimap.instance;
        if (map == null || map.m_smallRoot == null || !CreativeMenuPlugin.ShowStatus.Value)
        {
            Hide();
            return;
        }

        // A label built against an older small-map object is rebuilt once that object changes.
        if (_text == null || _anchor == null || _anchor!.gameObject != map.m_smallRoot)
        {
            Build(map);
        }

        // Build leaves _text null when the root has no RectTransform or no parent.
        if (_text == null)
        {
            return;
        }

        // Видна по тем же правилам, что сама миникарта.
        bool visible = Access.MenuAllowed && map.m_smallRoot.activeInHierarchy
                       && Player.m_localPlayer != null
                       && Hud.instance != null && Hud.instance.m_rootObject != null
                       && Hud.instance.m_rootObject.activeInHierarchy;
        if (_text!.gameObject.activeSelf != visible)
        {
            _text.gameObject.SetActive(visible);
        }

        if (!visible)
        {
            return;
        }

        // Прилипает к миникарте — едет, когда игрок меняет ей размер.
        _anchor!.GetWorldCorners(Corners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the average of
        // entries 0 and 3 is the bottom edge's midpoint. The margin is scaled by lossyScale.y to
        // turn 8 UI units into world units: at scale 0.5 the gap is 4.
        Vector3 below = (Corners[0] + Corners[3]) * 0.5f;
        RectTransform rt = _text!.rectTransform;
        UiKit.MoveTo(rt, below - new Vector3(0f, Margin * rt.lossyScale.y, 0f));

        // One bit per toggle: god 1, ghost 2, fly 4, map teleport 8, free camera 16. With god and
        // fly on the mask is 5. The text is rebuilt only on a change, so lookups and concatenation
        // don't run every frame.
        int state = (PlayerCheats.God ? 1 : 0)
                    | (PlayerCheats.Ghost ? 2 : 0)
                    | (PlayerCheats.Fly ? 4 : 0)
                    | (PlayerCheats.MapTeleport ? 8 : 0)
                    | (PlayerCheats.FreeCamera ? 16 : 0);
        if (state != _shownState)
        {
            _shownState = state;
            _text!.text = Line("god", PlayerCheats.God) + "\n"
                          + Line("ghost", PlayerCheats.Ghost) + "\n"
                          + Line("fly", PlayerCheats.Fly) + "\n"
                          + Line("map_teleport", PlayerCheats.MapTeleport) + "\n"
                          + Line("free_camera", PlayerCheats.FreeCamera);
        }
    }

    private static string Line(string key, bool on)
    {
        // The localized on/off word is wrapped in a rich-text colour tag. The status_line format
        // receives the toggle name as {0} and that tag as {1}.
        string state = "<color=" + (on ? On : Off) + ">" + Lang.Get(on ? "switch_on" : "switch_off") + "</color>";
        return string.Format(Lang.Get("status_line"), Lang.Get(key), state);
    }

    private static void Build(Minimap map)
    {
        if (_text != null)
        {
            // The old label is destroyed before a new one replaces it, so two labels never stay
            // alive.
            Object.Destroy(_text!.gameObject);
        }
        _text = null;
        _anchor = map.m_smallRoot.GetComponent<RectTransform>();
        Transform? parent = map.m_smallRoot.transform.parent;
        if (_anchor == null || parent == null)
        {
            return;
        }

        // Width is at least 240 or the minimap's width. Overflow mode lets lines past the 130-unit
        // height still draw.
        _text = UiKit.NewText("CreativeStatus", parent, Vector2.zero,
            new Vector2(Mathf.Max(240f, _anchor.rect.width), 130f), string.Empty,
            16f, Color.white, TextAlignmentOptions.Top, false, UiKit.TitleFont);
        RectTransform rt = _text!.rectTransform;
        // Pivot at top centre makes the label hang down from the point that Update moves it to.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 1f);
        _text.overflowMode = TextOverflowModes.Overflow;
        _text.outlineWidth = 0.15f;
        _text.outlineColor = new Color32(74, 44, 18, 255);
        _shownState = -1;
    }

    /// <summary>
    /// Only deactivates the label; the object is kept and shown again later.
    /// </summary>
    private static void Hide()
    {
        if (_text != null && _text!.gameObject.activeSelf)
        {
            _text!.gameObject.SetActive(false);
        }
    }
}
