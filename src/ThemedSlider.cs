/*
 * Extends the Unity UI slider so that every kind of edit calls committed only when the value
 * really changed. This covers pointer press and drag, the left and right arrows, and Home, End,
 * Page Up and Page Down. A pointer gesture records its starting value on press and compares it
 * when the press or drag ends. Keyboard edits compare the value before and after each key.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    /// <summary>
    /// One numeric slider paired with an exact input box. It reports a commit
    /// whenever a pointer, arrow or key edit actually changes the value.
    /// </summary>
    public sealed class ThemedSlider : Slider, IEndDragHandler, IUpdateSelectedHandler
    {
        public Action committed;
        public float keyboardStep;
        internal InputField valueField;
        public Color activeFill = new Color32(126, 158, 93, 255);
        /// <summary>
        /// True from a left-button press until its first end event. Pointer up and end of drag both
        /// call FinishPointerEdit, and this flag makes the second call return early, so one gesture
        /// commits at most once.
        /// </summary>
        private bool pointerEditing;
        private float gestureValue;

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button edits the value.
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            // Captured before the base class moves the handle to the pointer, so a click that
            // jumps the value still counts as a change.
            gestureValue = value;
            pointerEditing = true;
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            if (eventData.button == PointerEventData.InputButton.Left) FinishPointerEdit();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            FinishPointerEdit();
        }

        private void FinishPointerEdit()
        {
            if (!pointerEditing) return;
            pointerEditing = false;
            if (!Mathf.Approximately(gestureValue, value)) committed?.Invoke();
        }

        public void CommitValue()
        {
            committed?.Invoke();
        }

        /// <summary>
        /// Whole-number sliders step by at least 1. Otherwise keyboardStep is used when positive,
        /// and one percent of the range when it is not. For example, a 0 to 50 slider steps by 0.5,
        /// and Page Up moves it by 5. The Slider value setter clamps to the range, so a step at
        /// either end changes nothing and commits nothing.
        /// </summary>
        private float Step { get { return wholeNumbers ? Mathf.Max(1f, keyboardStep) : (keyboardStep > 0f ? keyboardStep : (maxValue - minValue) * 0.01f); } }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            // Left/right adjust the value; other directions navigate as usual.
            if (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right)
            {
                float before = value;
                value += eventData.moveDir == MoveDirection.Left ? -Step : Step;
                if (!Mathf.Approximately(before, value)) committed?.Invoke();
                // Marks the event as used, so left and right do not also move selection to a
                // neighbouring control.
                eventData.Use();
                return;
            }
            base.OnMove(eventData);
        }

        public void OnUpdateSelected(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            float before = value;
            if (Input.GetKeyDown(KeyCode.Home)) value = minValue;
            else if (Input.GetKeyDown(KeyCode.End)) value = maxValue;
            else if (Input.GetKeyDown(KeyCode.PageUp)) value += Step * 10f;
            else if (Input.GetKeyDown(KeyCode.PageDown)) value -= Step * 10f;
            else return;
            if (!Mathf.Approximately(before, value)) committed?.Invoke();
            eventData.Use();
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            // The value box and fill follow the slider's disabled state.
            if (valueField != null) valueField.interactable = IsInteractable();
            Image fill = fillRect == null ? null : fillRect.GetComponent<Image>();
            if (fill != null)
            {
                if (state == SelectionState.Disabled) fill.color = new Color32(145, 137, 111, 170);
                else fill.color = activeFill;
            }
        }

        protected override void OnDisable()
        {
            // Drops an unfinished gesture, so an end event arriving after re-enabling cannot
            // commit against a stale start value.
            pointerEditing = false;
            base.OnDisable();
        }
    }
}
