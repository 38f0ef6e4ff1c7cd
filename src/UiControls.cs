/*
 * Builds rounded UI controls that all share one generated circle sprite, drawn nine-sliced so its
 * ends stay round at any width. MakeRounded scales that sprite to the control's height. NewSwitch
 * stacks a track, label and knob and attaches UiSwitch, which flips on click and animates the
 * knob. NewSlider wires a Unity Slider to a fill bar and handle. NewScrollList returns a masked
 * content rect with its own scrollbar. After filling it, callers set its height with
 * SetContentHeight so the scroll range matches.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimCreativeMenu;

/// <summary>
/// Свой переключатель и свой ползунок со скруглёнными формами.
/// </summary>
internal static class UiControls
{
    internal static readonly Color TrackOff = new Color(0.16f, 0.13f, 0.10f, 1f);
    internal static readonly Color TrackOn = new Color32(0xD7, 0x94, 0x28, 0xFF);
    internal static readonly Color Knob = new Color(0.96f, 0.92f, 0.84f, 1f);

    private const int PillSize = 64;

    private static Sprite? _pill;

    /// <summary>Кружок, который Unity режет на девять частей — углы не тянутся.</summary>
    internal static Sprite Pill
    {
        get
        {
            if (_pill != null)
            {
                return _pill;
            }
            // Built lazily on first use and cached in _pill, so every rounded control reuses one
            // texture.
            var tex = new Texture2D(PillSize, PillSize, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            float r = PillSize * 0.5f;
            var pixels = new Color[PillSize * PillSize];
            for (int y = 0; y < PillSize; y++)
            {
                for (int x = 0; x < PillSize; x++)
                {
                    // Pixel centres sit at +0.5. Alpha is r minus the distance plus 0.5, clamped,
                    // which gives a one-pixel soft edge: distance 31.5 gives 1, 32 gives 0.5, and
                    // 32.5 or more gives 0.
                    float dx = x + 0.5f - r;
                    float dy = y + 0.5f - r;
                    float a = Mathf.Clamp01(r - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                    pixels[y * PillSize + x] = new Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(pixels);
            // Uploads without mipmaps and marks the texture non-readable, so Unity drops the
            // CPU-side pixel copy.
            tex.Apply(false, true);
            // Borders of 31 on each side leave a 2-pixel centre strip that stretches; the corner
            // quarters keep their circular shape.
            float border = r - 1f;
            _pill = Sprite.Create(tex, new Rect(0f, 0f, PillSize, PillSize),
                new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            _pill.name = "CreativeMenu_Pill";
            return _pill;
        }
    }

    internal static Image NewRounded(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
    {
        Image img = UiKit.NewImage(name, parent, pos, size, color);
        MakeRounded(img, size.y);
        return img;
    }

    internal static void MakeRounded(Image img, float height)
    {
        img.sprite = Pill;
        img.type = Image.Type.Sliced;
        // The multiplier maps the 64-pixel circle onto the control's height. For height 30 it is
        // about 2.13, so each 31-pixel border draws at about 14.5 units, roughly a half-circle
        // end. Max(1, height) keeps a zero height from dividing by zero.
        img.pixelsPerUnitMultiplier = PillSize / Mathf.Max(1f, height);
    }

    internal static UiSwitch NewSwitch(string name, Transform parent, Vector2 pos, Action<bool> changed)
    {
        // Knob is 24 wide at x 3, leaving a 3-unit rim; 66 - 24 - 3 = 39 gives its far position.
        var size = new Vector2(66f, 30f);
        Image track = NewRounded(name, parent, pos, size, TrackOff);
        // The component goes on the track, which receives clicks for the whole switch.
        track.raycastTarget = true;

        TextMeshProUGUI label = UiKit.NewText("State", track.transform, Vector2.zero, size,
            string.Empty, 12f, UiKit.TextColor, TextAlignmentOptions.Center, false);
        label.fontStyle = FontStyles.Bold;

        Image knob = NewRounded("Knob", track.transform, new Vector2(3f, 3f), new Vector2(24f, 24f), Knob);

        var sw = track.gameObject.AddComponent<UiSwitch>();
        sw.Track = track;
        sw.KnobRect = knob.rectTransform;
        sw.StateText = label;
        sw.Changed = changed;
        // Starts off with the animation already finished, so it doesn't slide when it first
        // appears.
        sw.SetWithoutNotify(false, instant: true);
        return sw;
    }

    internal static Slider NewSlider(string name, Transform parent, Vector2 pos, Vector2 size,
        float min, float max, float value, Action<float> changed)
    {
        RectTransform root = UiKit.NewRect(name, parent, pos, size);
        root.gameObject.SetActive(false);

        float trackH = 10f;
        Image back = NewRounded("Background", root, new Vector2(0f, (size.y - trackH) * 0.5f),
            new Vector2(size.x, trackH), TrackOff);
        back.raycastTarget = true;

        var fillArea = UiKit.NewRect("FillArea", root, new Vector2(0f, (size.y - trackH) * 0.5f),
            new Vector2(size.x, trackH));
        // Created at zero size and then stretched over the fill area; the Slider sets its anchors
        // from the value.
        Image fill = UiKit.NewImage("Fill", fillArea, Vector2.zero, Vector2.zero, TrackOn);
        MakeRounded(fill, trackH);
        UiKit.Stretch(fill.rectTransform, 0f, 0f, 0f, 0f);

        float handle = size.y;
        var handleArea = UiKit.NewRect("HandleArea", root, Vector2.zero, size);
        // Insets the handle area by half a handle on two opposite sides, so at min and max the
        // knob still sits fully over the track.
        UiKit.Stretch(handleArea, handle * 0.5f, 0f, handle * 0.5f, 0f);
        Image knob = NewRounded("Handle", handleArea, Vector2.zero, new Vector2(handle, handle), Knob);
        knob.raycastTarget = true;
        RectTransform handleRT = knob.rectTransform;
        // Anchored at x 0 over the full height. The Slider moves these x anchors, so the handle's
        // width comes from sizeDelta and its height from the anchors.
        handleRT.anchorMin = new Vector2(0f, 0f);
        handleRT.anchorMax = new Vector2(0f, 1f);
        handleRT.pivot = new Vector2(0.5f, 0.5f);
        handleRT.sizeDelta = new Vector2(handle, 0f);
        handleRT.anchoredPosition = Vector2.zero;

        var slider = root.gameObject.AddComponent<Slider>();
        slider.fillRect = fill.rectTransform;
        slider.handleRect = handleRT;
        slider.targetGraphic = knob;
        slider.direction = Slider.Direction.LeftToRight;
        slider.minValue = min;
        slider.maxValue = max;
        // Values snap to integers.
        slider.wholeNumbers = true;
        slider.transition = Selectable.Transition.ColorTint;
        ColorBlock cb = slider.colors;
        cb.highlightedColor = new Color(1f, 0.9f, 0.7f, 1f);
        cb.pressedColor = new Color(0.85f, 0.75f, 0.55f, 1f);
        slider.colors = cb;
        // Кольца Tab не надо: фокус сбрасывается, когда курсор уходит на вкладку.
        Navigation nav = slider.navigation;
        nav.mode = Navigation.Mode.None;
        slider.navigation = nav;

        slider.gameObject.SetActive(true);
        // The first value is set before the listener is added, so building a slider never calls
        // changed.
        slider.SetValueWithoutNotify(value);
        // A lambda adapts the Action to UnityEvent's listener type.
        slider.onValueChanged.AddListener(v => changed(v));
        return slider;
    }

    /// <summary>Список с колёсиком: без прокрутки раскладка уезжала за нижний край меню.</summary>
    internal static RectTransform NewScrollList(string name, Transform parent, Vector2 pos, Vector2 size,
        out ScrollRect scroll)
    {
        float barW = 18f;
        // The viewport is narrowed by the bar width plus a 4-unit gap, and the scrollbar fills
        // that space on the right.
        RectTransform viewport = UiKit.NewFrame(name, parent, pos, new Vector2(size.x - barW - 4f, size.y),
            new Color(0.03f, 0.025f, 0.02f, 0.85f));
        // Clips rows that scroll outside the viewport.
        viewport.gameObject.AddComponent<RectMask2D>();
        // Под собой холст, иначе колёсико уходит в мир.
        Image panel = viewport.GetComponent<Image>();
        if (panel != null)
        {
            panel.raycastTarget = true;
        }

        // Anchored to the top and stretched across, with a top pivot, so it grows downward. Its
        // height is 0 until SetContentHeight.
        RectTransform content = UiKit.NewRect("Content", viewport, Vector2.zero, new Vector2(viewport.sizeDelta.x, 0f));
        content.anchorMin = new Vector2(0f, 1f);
        content.anchorMax = new Vector2(1f, 1f);
        content.pivot = new Vector2(0.5f, 1f);
        content.anchoredPosition = Vector2.zero;
        content.sizeDelta = new Vector2(0f, 0f);

        // The scrollbar is parented beside the viewport, not inside it, so the mask can't clip it.
        Scrollbar bar = UiKit.NewScrollbar(parent, new Vector2(pos.x + size.x - barW, pos.y), new Vector2(barW, size.y));

        scroll = viewport.gameObject.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = content;
        scroll.horizontal = false;
        scroll.vertical = true;
        // Clamped movement without inertia stops the list at both ends. Each wheel notch moves 32
        // units.
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 32f;
        scroll.inertia = false;
        scroll.verticalScrollbar = bar;
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        return content;
    }

    internal static void SetContentHeight(RectTransform content, float height)
    {
        // Zero width with stretched anchors keeps the content as wide as the viewport. A height no
        // taller than the viewport leaves nothing to scroll.
        content.sizeDelta = new Vector2(0f, height);
    }
}

/// <summary>Пилюля с кнопкой-каплей: светится, когда включено.</summary>
internal sealed class UiSwitch : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Assigned by NewSwitch; each use checks for null.
    /// </summary>
    internal Image? Track;
    internal RectTransform? KnobRect;
    internal TextMeshProUGUI? StateText;
    internal Action<bool>? Changed;

    private bool _on;
    /// <summary>
    /// Animation progress, from 0 when fully off to 1 when fully on.
    /// </summary>
    private float _t;

    internal bool IsOn => _on;

    /// <summary>
    /// Only the left button toggles. The text switches at once, the knob and colour catch up in
    /// Update, and then Changed gets the new state.
    /// </summary>
    public void OnPointerClick(PointerEventData e)
    {
        if (e.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        UiKit.PlayClick();
        _on = !_on;
        RefreshText();
        Changed?.Invoke(_on);
    }

    /// <summary>
    /// Doesn't invoke Changed. With instant, _t jumps to its end value so nothing animates.
    /// </summary>
    internal void SetWithoutNotify(bool on, bool instant = false)
    {
        _on = on;
        if (instant)
        {
            _t = on ? 1f : 0f;
        }
        RefreshText();
        Apply();
    }

    private void RefreshText()
    {
        if (StateText == null)
        {
            return;
        }
        StateText.text = _on ? Lang.Get("switch_on") : Lang.Get("switch_off");
        // Pads the side where the knob rests, so the word sits in the free half.
        StateText.margin = _on ? new Vector4(6f, 0f, 30f, 0f) : new Vector4(30f, 0f, 6f, 0f);
        StateText.color = _on ? new Color(0.15f, 0.08f, 0.02f, 1f) : UiKit.TextDim;
    }

    private void Update()
    {
        float target = _on ? 1f : 0f;
        // MoveTowards lands exactly on the target, so this stops the work once the animation ends.
        if (Mathf.Approximately(_t, target))
        {
            return;
        }
        // 8 per second makes a full swipe take 0.125 s. Unscaled time keeps it moving when the
        // time scale is 0.
        _t = Mathf.MoveTowards(_t, target, Time.unscaledDeltaTime * 8f);
        Apply();
    }

    private void Apply()
    {
        if (Track != null)
        {
            Track.color = Color.Lerp(UiControls.TrackOff, UiControls.TrackOn, _t);
        }
        if (KnobRect != null)
        {
            // The knob slides from x 3 to x 39 and sits 3 units below the track's top.
            KnobRect.anchoredPosition = new Vector2(Mathf.Lerp(3f, 39f, _t), -3f);
        }
    }
}
