// Stand-in of UnityEngine.UI: Graphic, Image, Selectable, Button, Slider, Scrollbar, ScrollRect, RectMask2D, CanvasScaler.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        /// <summary>
        /// Unity's Graphic returns its default material when none has been set; this stub returns
        /// null until a material is assigned.
        /// </summary>
        public virtual Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public partial struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public partial struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>Base of controls: interactable (also through parent CanvasGroups), colours and navigation.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;

        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                    {
                        return false;
                    }
                    if (g.enabled && g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>Left click invokes onClick when active and interactable.</summary>
    public partial class Button : Selectable, IPointerClickHandler
    {
        public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    /// <summary>Value between minValue and maxValue (whole numbers when asked); a change fires onValueChanged.</summary>
    public partial class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public partial class SliderEvent : UnityEvent<float> { }

        private float _min;
        private float _max = 1f;
        private bool _whole;
        private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        /// <summary>
        /// This stub never moves fillRect or handleRect when the value changes, unlike Unity's
        /// Slider, which updates their anchors. It also takes no pointer or drag input.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float minValue { get { return _min; } set { _min = value; Set(_value, true); } }
        public float maxValue { get { return _max; } set { _max = value; Set(_value, true); } }
        public bool wholeNumbers { get { return _whole; } set { _whole = value; Set(_value, true); } }
        public float value { get { return _value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(_min, _max), Math.Max(_min, _max));
            if (_whole)
            {
                v = Mathf.Round(v);
            }
            if (v == _value)
            {
                return;
            }
            _value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>Value 0..1 (stepped when numberOfSteps > 1); a change fires onValueChanged.</summary>
    public partial class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public partial class ScrollEvent : UnityEvent<float> { }

        private float _value;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }
        public int numberOfSteps { get; set; }
        public float value { get { return _value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (numberOfSteps > 1)
            {
                v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            }
            if (v == _value)
            {
                return;
            }
            _value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>Scrolls content inside viewport; normalized positions follow content's place (0 = bottom/left, 1 = top/right).</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public partial class ScrollRectEvent : UnityEvent<Vector2> { }

        private Scrollbar _vbar;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar verticalScrollbar
        {
            get { return _vbar; }
            // Assigning a new scrollbar here leaves the previous scrollbar's listener attached,
            // whereas Unity's ScrollRect removes it. The old listener then acts only when the new
            // bar's value equals the value that was sent.
            set { _vbar = value; _vbar?.onValueChanged.AddListener(v => { if (_vbar != null && _vbar.value == v) { SetNormalized(1, v); } }); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }

        private RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        private float GetNormalized(int axis)
        {
            if (content == null)
            {
                return 0f;
            }
            Rect c = content.ScreenRect(), v = View.ScreenRect();
            float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
            float hidden = (axis == 0 ? c.width : c.height) - (axis == 0 ? v.width : v.height);
            if (hidden <= 0.001f)
            {
                return vMin > cMin ? 1f : 0f;
            }
            return (vMin - cMin) / hidden;
        }

        private void SetNormalized(int axis, float value)
        {
            if (content == null)
            {
                return;
            }
            value = Mathf.Clamp01(value);
            Rect c = content.ScreenRect(), v = View.ScreenRect();
            float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
            float hidden = Math.Max(0f, (axis == 0 ? c.width : c.height) - (axis == 0 ? v.width : v.height));
            float shift = (vMin - value * hidden) - cMin;
            float scale = content.lossyScale[axis] == 0f ? 1f : content.lossyScale[axis];
            if (Math.Abs(shift) < 0.0001f)
            {
                return;
            }
            Vector2 ap = content.anchoredPosition;
            ap[axis] += shift / scale;
            content.anchoredPosition = ap;
            Scrollbar bar = axis == 0 ? null : _vbar;
            bar?.SetValueWithoutNotify(value);
            // This stub fires onValueChanged at once on every move. Unity's ScrollRect fires it
            // from LateUpdate when the bounds have changed, and this stub has no elastic
            // spring-back or inertia.
            onValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>Wheel: moves by delta * scrollSensitivity pixels.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (content == null || !IsActive())
            {
                return;
            }
            Vector2 ap = content.anchoredPosition;
            // Only scrollDelta.y is read, and it moves a single axis: the vertical one when
            // enabled, or else the horizontal one. Unity's ScrollRect uses both delta components
            // and can move both axes.
            if (vertical)
            {
                ap.y -= data.scrollDelta.y * scrollSensitivity;
            }
            else if (horizontal)
            {
                ap.x += data.scrollDelta.y * scrollSensitivity;
            }
            content.anchoredPosition = ap;
            if (movementType == MovementType.Clamped)
            {
                normalizedPosition = normalizedPosition;
            }
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    /// <summary>Clips children to its rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class RectMask2D : UIBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        /// <summary>
        /// The scaler fields are stored but never scale the canvas here, unlike Unity's
        /// CanvasScaler.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }
}
