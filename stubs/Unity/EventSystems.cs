// Stand-in of UnityEngine.EventSystems: EventSystem (selection and host-facing Click/Hover/Drag),
// event data, handler interfaces and UIBehaviour.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Imitates Unity's event-system types: handler interfaces, pointer data and an EventSystem
    /// that keeps the selection and, through the host-facing Click, Hover, Drag and Scroll, calls
    /// handlers found up the target's parent chain directly, with no raycast or input module; each
    /// of these moves Input.mousePosition to the target's screen centre first.
    /// </summary>
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Base of UI components.</summary>
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class BaseEventData
    {
        /// <summary>
        /// The eventSystem argument is ignored here, so currentInputModule is always null, unlike
        /// Unity, where it gives the current input module of the event system passed in.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { currentInputModule = null; }

        public object currentInputModule { get; private set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector2 screenPosition { get; set; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public Camera pressEventCamera { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered { get; set; } = new List<GameObject>();
    }

    /// <summary>
    /// Selection and pointer routing. EventSystem.current is the last enabled one. The host drives the pointer with Click, Hover,
    /// Drag and Scroll (each also moves Input.mousePosition to the target's centre, as a real pointer would be there).
    /// </summary>
    public partial class EventSystem : UIBehaviour
    {
        private GameObject _selected;
        private GameObject _hovered;

        public static EventSystem current { get; set; }
        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable() { current = this; }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                // Only one current system is tracked, so disabling it leaves current null even
                // while another EventSystem is enabled, unlike Unity, which keeps a list of
                // enabled systems and falls back to the next one.
                current = null;
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object (IDeselectHandler) and selects the new one (ISelectHandler).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested selection during a select or deselect callback is dropped silently here,
            // whereas Unity also logs an error for it.
            if (alreadySelecting || selected == _selected)
            {
                return;
            }
            alreadySelecting = true;
            GameObject old = _selected;
            _selected = selected;
            if (old != null)
            {
                Send<IDeselectHandler>(old, h => h.OnDeselect(pointer));
            }
            if (selected != null)
            {
                Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            alreadySelecting = false;
        }

        /// <summary>Nearest object at or above go (active in hierarchy) that has an enabled handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any())
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static IEnumerable<T> Handlers<T>(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return Enumerable.Empty<T>();
            }
            return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();
        }

        private static bool Send<T>(GameObject go, System.Action<T> call)
        {
            bool any = false;
            foreach (T h in Handlers<T>(go).ToList())
            {
                call(h);
                any = true;
            }
            return any;
        }

        private static bool SendUp<T>(GameObject go, System.Action<T> call) where T : IEventSystemHandler => Send(GetEventHandler<T>(go), call);

        private static Vector2 Centre(GameObject go) => go != null && go.transform is RectTransform rt ? rt.ScreenRect().center : (Vector2)Input.mousePosition;

        private PointerEventData NewPointer(GameObject target, PointerEventData.InputButton button)
        {
            Vector2 p = Centre(target);
            Input.mousePosition = p;
            RaycastResult hit = new RaycastResult { gameObject = target, screenPosition = p };
            return new PointerEventData(this) { button = button, position = p, pressPosition = p, pointerEnter = target, pointerCurrentRaycast = hit, pointerPressRaycast = hit, clickTime = Time.unscaledTime };
        }

        /// <summary>Host-facing: a click on target; selects the nearest Selectable and delivers to the nearest IPointerClickHandler at or above it.</summary>
        public bool Click(GameObject target, PointerEventData.InputButton button, int clickCount)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            Hover(target);
            PointerEventData data = NewPointer(target, button);
            data.clickCount = clickCount;
            data.eligibleForClick = true;
            GameObject down = GetEventHandler<IPointerDownHandler>(target);
            Send<IPointerDownHandler>(down, h => h.OnPointerDown(data));
            Selectable sel = target.GetComponentInParent<Selectable>();
            SetSelectedGameObject(sel != null && sel.IsInteractable() ? sel.gameObject : null, data);
            GameObject press = GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = press;
            data.rawPointerPress = target;
            Send<IPointerUpHandler>(down, h => h.OnPointerUp(data));
            return Send<IPointerClickHandler>(press, h => h.OnPointerClick(data));
        }

        /// <summary>Host-facing: the pointer moves onto target (null: off everything); exit/enter go to the objects left/entered.</summary>
        public void Hover(GameObject target)
        {
            if (target == _hovered)
            {
                return;
            }
            List<GameObject> oldChain = Chain(_hovered), newChain = Chain(target);
            PointerEventData data = NewPointer(target, PointerEventData.InputButton.Left);
            data.hovered = newChain;
            foreach (GameObject g in oldChain.Where(g => !newChain.Contains(g)))
            {
                Send<IPointerExitHandler>(g, h => h.OnPointerExit(data));
            }
            _hovered = target;
            foreach (GameObject g in newChain.Where(g => !oldChain.Contains(g)).Reverse())
            {
                Send<IPointerEnterHandler>(g, h => h.OnPointerEnter(data));
            }
        }

        private static List<GameObject> Chain(GameObject go)
        {
            List<GameObject> r = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                r.Add(t.gameObject);
            }
            return r;
        }

        /// <summary>Host-facing: left-button drag from source to dropTarget: begin/drag on the source's handler, drop on the target's, then end.</summary>
        public bool Drag(GameObject source, GameObject dropTarget)
        {
            if (source == null || !source.activeInHierarchy)
            {
                return false;
            }
            Hover(source);
            PointerEventData data = NewPointer(source, PointerEventData.InputButton.Left);
            GameObject drag = GetEventHandler<IDragHandler>(source) ?? GetEventHandler<IBeginDragHandler>(source);
            data.pointerDrag = drag;
            data.pointerPress = GetEventHandler<IPointerClickHandler>(source);
            data.dragging = true;
            Send<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
            Vector2 start = data.position;
            Vector2 end = Centre(dropTarget);
            Input.mousePosition = end;
            data.position = end;
            data.delta = end - start;
            RaycastResult hit = new RaycastResult { gameObject = dropTarget, screenPosition = end };
            data.pointerCurrentRaycast = hit;
            data.pointerEnter = dropTarget;
            Send<IDragHandler>(drag, h => h.OnDrag(data));
            Hover(dropTarget);
            Input.mousePosition = end;
            bool dropped = dropTarget != null && SendUp<IDropHandler>(dropTarget, h => h.OnDrop(data));
            data.dragging = false;
            Send<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            return dropped;
        }

        /// <summary>Host-facing: the wheel over target, delivered to the nearest IScrollHandler at or above it.</summary>
        public bool Scroll(GameObject target, float delta)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            Hover(target);
            PointerEventData data = NewPointer(target, PointerEventData.InputButton.Left);
            data.scrollDelta = new Vector2(0f, delta);
            return SendUp<IScrollHandler>(target, h => h.OnScroll(data));
        }
    }
}
