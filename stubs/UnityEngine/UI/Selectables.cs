/*
 * Stand-in for Unity's UI controls: Selectable (interactable, navigation between controls, state
 * transitions by colour tint or sprite swap), Button, Slider, Scrollbar, ScrollRect and InputField,
 * driven by the EventSystem's events. Nothing is drawn; the controls move their handle, fill and
 * content rects as Unity's do.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = .1f
                };
            }
        }
    }

    [System.Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    [System.Serializable]
    public struct Navigation : System.IEquatable<Navigation>
    {
        [System.Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        static readonly List<Selectable> all = new List<Selectable>();

        Navigation m_Navigation = Navigation.defaultNavigation;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        SpriteState m_SpriteState;
        Transition m_Transition = Transition.ColorTint;
        Graphic m_TargetGraphic;
        bool m_Interactable = true;
        bool isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; OnSetProperty(); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; OnSetProperty(); } }
        Image image { get { return m_TargetGraphic as Image; } }
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        public virtual bool IsInteractable() { return m_Interactable; }

        // Slider and Scrollbar follow a drag of the left button while active and interactable.
        protected bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        protected override void OnEnable()
        {
            all.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            all.Remove(this);
            isPointerInside = isPointerDown = hasSelection = false;
            // Unity clears a disabled control at once to a white tint, or to no override sprite,
            // whatever normalColor is; this stub asks for the normal state's transition instead.
            DoStateTransition(currentSelectionState, true);
        }

        void OnSetProperty() { if (isActiveAndEnabled) DoStateTransition(currentSelectionState, false); }
        void Evaluate() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false); }

        /// <summary>Tints the target graphic's renderer or swaps the image's sprite for the state.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!isActiveAndEnabled) return;
            Color tint; Sprite sprite;
            switch (state)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; sprite = m_SpriteState.highlightedSprite; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; sprite = m_SpriteState.pressedSprite; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; sprite = m_SpriteState.selectedSprite; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; sprite = m_SpriteState.disabledSprite; break;
                default: tint = m_Colors.normalColor; sprite = null; break;
            }
            // The Animation transition sets nothing in this stub, while Unity sets the state's
            // trigger on the control's Animator.
            if (m_Transition == Transition.ColorTint && m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
            else if (m_Transition == Transition.SpriteSwap && image != null) image.overrideSprite = sprite;
        }

        /// <summary>The control whose centre lies best in the direction: far along it and near, as Unity scores it.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            RectTransform rt = transform as RectTransform;
            // Unity measures from the point where the direction leaves this control's rect edge;
            // this stub measures from the rect's centre, so close neighbours can score
            // differently.
            Vector3 origin = rt == null ? transform.position : rt.TransformPoint(rt.rect.center);
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in all)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                RectTransform r = sel.transform as RectTransform;
                Vector3 center = r == null ? sel.transform.position : r.TransformPoint(r.rect.center);
                Vector3 v = center - origin;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; bestPick = sel; }
            }
            return bestPick;
        }

        Selectable Find(Selectable explicitPick, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitPick;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * dir);
            return null;
        }
        public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        /// <summary>
        /// Only onClick runs on submit; Unity also shows the pressed state and fades it back
        /// afterwards.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    /// <summary>A left-to-right slider: the fill stretches and the handle moves to the value's place along their container.</summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public class SliderEvent : UnityEvent<float> { }

        RectTransform m_FillRect, m_HandleRect;
        float m_MinValue, m_MaxValue = 1f, m_Value;
        bool m_WholeNumbers;
        Vector2 m_Offset;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        float StepSize { get { return m_WholeNumbers ? 1 : (m_MaxValue - m_MinValue) * .1f; } }

        /// <summary>Clamps to the range (rounded for whole numbers); a change moves the visuals and tells onValueChanged.</summary>
        protected virtual void Set(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            onValueChanged.Invoke(v);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateVisuals(); }

        void UpdateVisuals()
        {
            float n = normalizedValue;
            // This stub always moves the fill by its anchors; Unity instead sets fillAmount when
            // the fill's image is of the Filled type.
            if (m_FillRect != null) { m_FillRect.anchorMin = Vector2.zero; m_FillRect.anchorMax = new Vector2(n, 1); }
            if (m_HandleRect != null) { m_HandleRect.anchorMin = new Vector2(n, 0); m_HandleRect.anchorMax = new Vector2(n, 1); }
        }

        RectTransform ClickRect
        {
            get
            {
                if (m_HandleRect != null && m_HandleRect.parent is RectTransform h) return h;
                return m_FillRect != null ? m_FillRect.parent as RectTransform : null;
            }
        }

        // Sets the value from where the pointer lies along the handle's (or fill's) container.
        void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform click = ClickRect;
            Vector2 local;
            if (click == null || click.rect.width <= 0 || !RectTransformUtility.ScreenPointToLocalPointInRectangle(click, eventData.position, cam, out local)) return;
            normalizedValue = Mathf.Clamp01((local.x - m_Offset.x - click.rect.x) / click.rect.width);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            m_Offset = Vector2.zero;
            if (m_HandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera))
            {
                Vector2 local;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out local)) m_Offset = local;
            }
            else UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData)) UpdateDrag(eventData, eventData.pressEventCamera); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        public override void OnMove(AxisEventData eventData)
        {
            if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) Set(value - StepSize);
            else if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) Set(value + StepSize);
            else base.OnMove(eventData);
        }

        // Left and right stay with an automatic slider for its value.
        public override Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft(); }
        public override Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight(); }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }

        RectTransform m_HandleRect;
        Direction m_Direction = Direction.LeftToRight;
        float m_Value, m_Size = .2f;
        Vector2 m_Offset;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public float value { get { return m_Value; } set { Set(value); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        bool Reverse { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        void Set(float input, bool sendCallback = true)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(value);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateVisuals(); }

        // The handle covers `size` of the container, placed by value along the free part.
        void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            Vector2 min = Vector2.zero, max = Vector2.one;
            float start = value * (1 - m_Size);
            if (Reverse) { min[Axis] = 1 - start - m_Size; max[Axis] = 1 - start; }
            else { min[Axis] = start; max[Axis] = start + m_Size; }
            m_HandleRect.anchorMin = min; m_HandleRect.anchorMax = max;
        }

        RectTransform Container { get { return m_HandleRect != null ? m_HandleRect.parent as RectTransform : null; } }

        void UpdateDrag(PointerEventData eventData)
        {
            RectTransform container = Container;
            Vector2 local;
            if (container == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, eventData.pressEventCamera, out local)) return;
            Vector2 handleCorner = local - m_Offset - container.rect.position - (m_HandleRect.rect.size - m_HandleRect.sizeDelta) * .5f;
            float length = (Axis == 0 ? container.rect.width : container.rect.height) * (1 - m_Size);
            if (length <= 0) return;
            float n = handleCorner[Axis] / length;
            Set(Reverse ? 1 - n : n);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData) || Container == null) return;
            m_Offset = Vector2.zero;
            Vector2 local;
            if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out local))
                m_Offset = local - m_HandleRect.rect.center;
        }

        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData) && Container != null) UpdateDrag(eventData); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        /// <summary>A press beside the handle pages the value one handle size toward the pointer.</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            if (m_HandleRect == null || RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera)) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out local)) return;
            float along = local[Axis] - m_HandleRect.rect.center[Axis];
            // This pages once for each press; Unity keeps paging while the button stays down and
            // the pointer stays beside the handle.
            Set(value + (along > 0 == !Reverse ? m_Size : -m_Size));
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            const float step = .1f;
            bool horizontal = Axis == 0;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: if (horizontal && FindSelectableOnLeft() == null) Set(Reverse ? value + step : value - step); else base.OnMove(eventData); break;
                case MoveDirection.Right: if (horizontal && FindSelectableOnRight() == null) Set(Reverse ? value - step : value + step); else base.OnMove(eventData); break;
                case MoveDirection.Up: if (!horizontal && FindSelectableOnUp() == null) Set(Reverse ? value - step : value + step); else base.OnMove(eventData); break;
                case MoveDirection.Down: if (!horizontal && FindSelectableOnDown() == null) Set(Reverse ? value + step : value - step); else base.OnMove(eventData); break;
            }
        }

        public override Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Automatic && Axis == 0 ? null : base.FindSelectableOnLeft(); }
        public override Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Automatic && Axis == 0 ? null : base.FindSelectableOnRight(); }
        public override Selectable FindSelectableOnUp() { return navigation.mode == Navigation.Mode.Automatic && Axis == 1 ? null : base.FindSelectableOnUp(); }
        public override Selectable FindSelectableOnDown() { return navigation.mode == Navigation.Mode.Automatic && Axis == 1 ? null : base.FindSelectableOnDown(); }
    }

    /// <summary>
    /// Moves its content inside the viewport by drag and scroll wheel, keeps it inside when Clamped or
    /// Elastic once released, and keeps its vertical scrollbar's size and value in step.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        Scrollbar m_VerticalScrollbar;
        Vector2 m_PointerStartLocalCursor, m_ContentStartPosition, m_PrevPosition;
        Vector2 viewMin, viewMax, contentMin, contentMax;
        bool m_Dragging, m_HasPrev;

        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { Hook(m_VerticalScrollbar, value, v => SetNormalizedPosition(v, 1)); m_VerticalScrollbar = value; } }

        readonly Dictionary<Scrollbar, UnityAction<float>> hooks = new Dictionary<Scrollbar, UnityAction<float>>();
        void Hook(Scrollbar old, Scrollbar next, UnityAction<float> call)
        {
            UnityAction<float> existing;
            if (old != null && hooks.TryGetValue(old, out existing)) { old.onValueChanged.RemoveListener(existing); hooks.Remove(old); }
            if (next != null) { next.onValueChanged.AddListener(call); hooks[next] = call; }
        }

        protected RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        // The view's and the content's rects in the view's space.
        void UpdateBounds()
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            viewMin = v.min; viewMax = v.max;
            if (content == null) { contentMin = viewMin; contentMax = viewMax; return; }
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue); contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector2 p = view.InverseTransformPoint(c);
                contentMin = Vector2.Min(contentMin, p); contentMax = Vector2.Max(contentMax, p);
            }
            // Content smaller than the view stays put by its pivot, as in Unity.
            Vector2 excess = (viewMax - viewMin) - (contentMax - contentMin);
            for (int i = 0; i < 2; i++)
                if (excess[i] > 0)
                {
                    contentMin[i] -= excess[i] * content.pivot[i];
                    contentMax[i] += excess[i] * (1 - content.pivot[i]);
                }
        }

        // How far the content must move by `delta` plus this to stay inside the view.
        Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            Vector2 min = contentMin, max = contentMax;
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 ? !horizontal : !vertical) continue;
                min[i] += delta[i]; max[i] += delta[i];
                if (min[i] > viewMin[i]) offset[i] = viewMin[i] - min[i];
                else if (max[i] < viewMax[i]) offset[i] = viewMax[i] - max[i];
            }
            return offset;
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position != content.anchoredPosition) { content.anchoredPosition = position; UpdateBounds(); }
        }

        // The content moves only while dragged or scrolled (no inertia here), so nothing is left to stop.
        public virtual void StopMovement() { }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            Vector2 position = content.anchoredPosition + delta * scrollSensitivity;
            if (movementType == MovementType.Clamped) position += CalculateOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
            UpdateScrollbars();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            UpdateBounds();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
            UpdateBounds();
            Vector2 position = m_ContentStartPosition + (local - m_PointerStartLocalCursor);
            Vector2 offset = CalculateOffset(position - content.anchoredPosition);
            position += offset;
            if (movementType == MovementType.Elastic)
                for (int i = 0; i < 2; i++)
                    if (offset[i] != 0)
                    {
                        float viewSize = (viewMax - viewMin)[i];
                        position[i] -= (1 - 1 / (Mathf.Abs(offset[i]) * .55f / viewSize + 1)) * viewSize * Mathf.Sign(offset[i]);
                    }
            SetContentAnchoredPosition(position);
            UpdateScrollbars();
        }

        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            UpdateBounds();
            if (!m_Dragging && movementType != MovementType.Unrestricted)
            {
                // An Elastic overshoot snaps back within a single LateUpdate here, as a Clamped
                // one does; Unity springs it back smoothly over the elasticity time.
                Vector2 offset = CalculateOffset(Vector2.zero);
                if (offset != Vector2.zero) SetContentAnchoredPosition(content.anchoredPosition + offset);
            }
            UpdateScrollbars();
            Vector2 now = new Vector2(NormalizedPosition(0), NormalizedPosition(1));
            if (!m_HasPrev || now != m_PrevPosition) { if (m_HasPrev) onValueChanged.Invoke(now); m_PrevPosition = now; m_HasPrev = true; }
        }

        void UpdateScrollbars()
        {
            Scrollbar bar = m_VerticalScrollbar;
            if (bar == null || content == null) return;
            float contentSize = contentMax.y - contentMin.y, viewSize = viewMax.y - viewMin.y;
            // AutoHideAndExpandViewport only hides the bar in this stub; Unity also widens the
            // viewport into the freed space.
            if (verticalScrollbarVisibility != ScrollbarVisibility.Permanent)
            {
                bool needed = contentSize > viewSize + .01f;
                if (bar.gameObject.activeSelf != needed) bar.gameObject.SetActive(needed);
            }
            bar.size = contentSize > 0 ? Mathf.Clamp01(viewSize / contentSize) : 1;
            bar.SetValueWithoutNotify(NormalizedPosition(1));
        }

        float NormalizedPosition(int axis)
        {
            float contentSize = (contentMax - contentMin)[axis], viewSize = (viewMax - viewMin)[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin[axis] > contentMin[axis] ? 1 : 0;
            return (viewMin[axis] - contentMin[axis]) / (contentSize - viewSize);
        }

        /// <summary>Moves the content so that `value` (0 = bottom/left, 1 = top/right) of its hidden part lies below/left of the view.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            UpdateBounds();
            float hidden = (contentMax - contentMin)[axis] - (viewMax - viewMin)[axis];
            float target = viewMin[axis] - value * hidden;
            float move = target - contentMin[axis];
            if (Mathf.Abs(move) <= .01f) return;
            Vector3 local = content.localPosition;
            local[axis] += move;
            content.localPosition = local;
            UpdateBounds();
            UpdateScrollbars();
        }

        public Vector2 normalizedPosition
        {
            get { UpdateBounds(); return new Vector2(NormalizedPosition(0), NormalizedPosition(1)); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float verticalNormalizedPosition { get { UpdateBounds(); return NormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }
    }

    /// <summary>
    /// A one-line or multi-line text box: text (clipped to characterLimit, single lines without line
    /// breaks) shown in textComponent and the placeholder while empty; focus comes with selection,
    /// Return ends a single-line edit and Escape restores the text from before the edit. The host
    /// types no characters: the text is set.
    /// </summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IDragHandler, IEndDragHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class EndEditEvent : UnityEvent<string> { }

        string m_Text = "", m_OriginalText = "";
        Text m_TextComponent;
        Graphic m_Placeholder;
        int m_CharacterLimit;
        LineType m_LineType = LineType.SingleLine;
        bool m_Focused;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Mathf.Max(0, value); SetText(m_Text, true); } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; SetText(m_Text, true); } }
        public bool isFocused { get { return m_Focused; } }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\r", "").Replace("\n", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            // Focus and the saved original text begin at once; Unity waits for the field's next
            // LateUpdate.
            if (m_Focused) return;
            m_Focused = true;
            m_OriginalText = m_Text;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_Focused) return;
            bool end = false;
            if (Input.GetKeyDown(KeyCode.Escape)) { SetText(m_OriginalText, true); end = true; }
            if (m_LineType != LineType.MultiLineNewline && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) end = true;
            if (end) DeactivateInputField();
            eventData.Use();
        }

        /// <summary>
        /// Both drag handlers have empty bodies; Unity's InputField selects text while it is
        /// dragged.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
