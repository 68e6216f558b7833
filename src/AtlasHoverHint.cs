/*
 * Merges pointer hover and UI selection into one enter/exit pair. Enter fires on either event and
 * can fire twice. Exit fires only once neither remains, and disabling clears both and always fires
 * exit.
 */
namespace DorteRel.Reborn
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    /// <summary>Game-owned hover and keyboard-focus announcements for the atlas.</summary>
    public class AtlasHoverHint : MonoBehaviour, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public Action enter, exit;
        bool hovered, focused;
        public void OnPointerEnter(PointerEventData e) { hovered = true; enter?.Invoke(); }
        public void OnPointerExit(PointerEventData e) { hovered = false; if (!focused) exit?.Invoke(); }
        public void OnSelect(BaseEventData e) { focused = true; enter?.Invoke(); }
        public void OnDeselect(BaseEventData e) { focused = false; if (!hovered) exit?.Invoke(); }
        void OnDisable() { hovered = focused = false; exit?.Invoke(); }
    }
}
