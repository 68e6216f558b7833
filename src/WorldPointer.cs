/*
 * Passes pointer input on the transparent world interaction rect to the game. A left press,
 * drag and release paint a stroke with the selected tool; a middle drag pans and the wheel zooms,
 * except in photo mode, which pans and zooms on its own. The right button is left to Update,
 * where it cancels placement or turns the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorteRel.Reborn
{
    public sealed class WorldPointer : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IScrollHandler
    {
        public DorteRelGame game;

        public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) game.StartStroke(e.position); }
        public void OnDrag(PointerEventData e)
        {
            if (e.button == PointerEventData.InputButton.Left) game.MoveStroke(e.position);
            else if (e.button == PointerEventData.InputButton.Middle && !game.IsPhotoMode061) game.Pan(e.delta);
        }
        public void OnPointerUp(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) game.EndStroke(); }
        /// <summary>
        /// Wheel up zooms in: one notch (scrollDelta.y 1) gives Zoom(-2).
        /// </summary>
        public void OnScroll(PointerEventData e) { if (!game.IsPhotoMode061) game.Zoom(-e.scrollDelta.y * 2f); }
    }
}
