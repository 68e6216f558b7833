/*
 * Stand-in for Unity's UnityEngine.EventSystems: the event data, the handler interfaces, ExecuteEvents
 * (delivery to a GameObject's handlers, or to the nearest handler among its parents), EventSystem
 * with the current selection, and StandaloneInputModule, which each frame turns Input's mouse and
 * keys into pointer, drag, scroll, move, submit and update-selected events on the topmost graphic
 * that GraphicRaycaster finds under the pointer.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used { get { return m_Used; } }
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get { return m_EventSystem == null ? null : m_EventSystem.currentSelectedGameObject; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
        public MoveDirection moveDir { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public int depth, sortingOrder;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; useDragThreshold = true; }
        public GameObject pointerEnter, pointerDrag;
        public readonly List<GameObject> hovered = new List<GameObject>();
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        /// <summary>
        /// Both cameras are always null in this stub; in Unity they come from the raycast module's
        /// event camera, which is null only for screen-space overlay canvases.
        /// </summary>
        public Camera enterEventCamera { get { return null; } }
        public Camera pressEventCamera { get { return null; } }
        public bool IsPointerMoving() { return delta.sqrMagnitude > 0f; }
        public bool IsScrolling() { return scrollDelta.sqrMagnitude > 0f; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static void Handlers<T>(GameObject target, List<T> into) where T : IEventSystemHandler
        {
            into.Clear();
            if (target == null || !target.activeInHierarchy) return;
            foreach (Component c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) into.Add(h);
        }

        /// <summary>Calls every active handler of T on target; true when there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var list = new List<T>();
            Handlers(target, list);
            foreach (T h in list)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return list.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            Handlers(go, list);
            return list.Count > 0;
        }

        /// <summary>The first of root and its parents that handles T, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, eventData, functor);
            return handler;
        }

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static readonly EventFunction<IDropHandler> dropHandler = (h, d) => h.OnDrop((PointerEventData)d);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);
        public static readonly EventFunction<IUpdateSelectedHandler> updateSelectedHandler = (h, d) => h.OnUpdateSelected(d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, d) => h.OnMove((AxisEventData)d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current { get; set; }
        GameObject m_Selected;
        bool m_Selecting;
        public int pixelDragThreshold = 10;
        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        /// <summary>Deselects the old selection, then selects the new one; a call made while selecting is ignored.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogWarning("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == m_Selected) return;
            m_Selecting = true;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            m_Selecting = false;
        }

        /// <summary>Every raycaster's hits, topmost first: higher sorting order, then later drawn.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.all.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // Ties are broken only by sorting order, then by the raycaster enabled later, then by
            // depth; Unity's comparer also weighs sorting layer, camera depth and hit distance, so
            // stacked canvases or world-space UI can order differently there.
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                : a.module != b.module ? b.module.order.CompareTo(a.module.order) : b.depth.CompareTo(a.depth));
        }

        protected override void OnEnable() { systems.Add(this); if (current == null) current = this; }
        protected override void OnDisable()
        {
            systems.Remove(this);
            if (current == this) current = systems.Count > 0 ? systems[0] : null;
        }

        /// <summary>Each frame the current system lets its input module turn Input into events.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            // Only the first BaseInputModule on this GameObject is consulted, and it runs whenever
            // active; Unity chooses among all modules by whether each should activate and switches
            // between them.
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled) module.Process();
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
        static int counter;
        internal int order;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        protected override void OnEnable() { order = ++counter; all.Add(this); }
        protected override void OnDisable() { all.Remove(this); }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates) if (r.gameObject != null) return r;
            return new RaycastResult();
        }

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform a = g1.transform; a != null; a = a.parent)
                for (Transform b = g2.transform; b != null; b = b.parent)
                    if (a == b) return a.gameObject;
            return null;
        }

        /// <summary>Sends exit to what the pointer left and enter to what it now is over, up to their common parent.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (newEnterTarget == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == newEnterTarget) return;
            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null)
                for (Transform t = data.pointerEnter.transform; t != null && (commonRoot == null || t != commonRoot.transform); t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            data.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        public float inputActionsPerSecond = 10f, repeatDelay = .5f;
        readonly PointerEventData[] m_Pointers = new PointerEventData[3];
        readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        Vector2 m_LastMove;
        float m_NextMoveTime;
        int m_ConsecutiveMoves;
        bool m_HasMouse;
        Vector2 m_LastMousePosition;

        /// <summary>
        /// No touch input is processed, navigation is sent unconditionally and focus is not
        /// checked; Unity's module also handles touches, honours the EventSystem's
        /// sendNavigationEvents setting and can skip processing while the application is unfocused.
        /// </summary>
        public override void Process()
        {
            bool used = SendUpdateEventToSelectedObject();
            if (!used) used = SendMoveEventToSelectedObject();
            if (!used) SendSubmitEventToSelectedObject();
            if (Input.mousePresent) ProcessMouseEvent();
        }

        bool SendUpdateEventToSelectedObject()
        {
            EventSystem system = eventSystem;
            if (system.currentSelectedGameObject == null) return false;
            var data = new BaseEventData(system);
            ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        /// <summary>Arrow keys and the Horizontal/Vertical axes move the selection: once on press, then after repeatDelay at inputActionsPerSecond.</summary>
        bool SendMoveEventToSelectedObject()
        {
            Vector2 move = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            if (move.sqrMagnitude < .36f) { m_ConsecutiveMoves = 0; m_LastMove = Vector2.zero; return false; }
            float time = Time.unscaledTime;
            bool similar = Vector2.Dot(move, m_LastMove) > 0;
            if (similar && time < m_NextMoveTime) return false;
            m_NextMoveTime = time + (similar && m_ConsecutiveMoves == 1 ? repeatDelay : 1f / inputActionsPerSecond);
            if (!similar) { m_ConsecutiveMoves = 0; m_NextMoveTime = time + repeatDelay; }
            m_ConsecutiveMoves++;
            m_LastMove = move;
            EventSystem system = eventSystem;
            var data = new AxisEventData(system);
            data.moveDir = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            if (system.currentSelectedGameObject != null) ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            return data.used;
        }

        void SendSubmitEventToSelectedObject()
        {
            EventSystem system = eventSystem;
            if (system.currentSelectedGameObject == null) return;
            // Submit fires only on the Return and keypad Enter keys, and there is no cancel event;
            // Unity's module reads its configurable Submit and Cancel input buttons and also sends
            // cancel events.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.submitHandler);
        }

        PointerEventData Pointer(int button)
        {
            if (m_Pointers[button] == null) m_Pointers[button] = new PointerEventData(eventSystem) { button = (PointerEventData.InputButton)button };
            return m_Pointers[button];
        }

        void ProcessMouseEvent()
        {
            Vector2 position = Input.mousePosition;
            Vector2 delta = m_HasMouse ? position - m_LastMousePosition : Vector2.zero;
            m_HasMouse = true;
            m_LastMousePosition = position;
            PointerEventData left = Pointer(0);
            left.position = position;
            eventSystem.RaycastAll(left, m_RaycastResultCache);
            RaycastResult hit = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            for (int button = 0; button < 3; button++)
            {
                PointerEventData data = Pointer(button);
                data.Reset();
                data.position = position;
                data.delta = delta;
                data.scrollDelta = button == 0 ? Input.mouseScrollDelta : Vector2.zero;
                data.pointerCurrentRaycast = hit;
                ProcessMousePress(data, Input.GetMouseButtonDown(button), Input.GetMouseButtonUp(button));
                if (button == 0) HandlePointerExitAndEnter(data, hit.gameObject);
                ProcessDrag(data);
            }
            if (left.IsScrolling())
                ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(hit.gameObject), left, ExecuteEvents.scrollHandler);
        }

        void ProcessMousePress(PointerEventData data, bool pressed, bool released)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                // No click count or click time is recorded on press, so double clicks cannot be
                // told apart; Unity tracks consecutive clicks in the event data.
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                EventSystem system = eventSystem;
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                data.pointerPress = newPressed;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false;
                data.pointerDrag = null;
            }
        }

        void ProcessDrag(PointerEventData data)
        {
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= eventSystem.pixelDragThreshold * eventSystem.pixelDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }
    }
}
