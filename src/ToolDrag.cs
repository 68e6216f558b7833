/*
 * Lets a dock tile be dragged onto the world. It sits on the tile beside its Button: a left drag
 * shows the tool's ghost, moves it and the placement preview with the pointer (the preview call
 * covers touch, where Update sees no mouse), and drops the tool where the drag ends. Drop itself
 * refuses drops off the world, on right-click or after the tool changed, and always hides the
 * ghost.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorteRel.Reborn
{
    public sealed class ToolDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public DorteRelGame game;
        public Tool tool;

        public void OnBeginDrag(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) game.ShowGhost(tool, e.position); }
        public void OnDrag(PointerEventData e) { game.MoveGhost(e.position); game.Preview(e.position); }
        public void OnEndDrag(PointerEventData e) { game.Drop(tool, e.position); }
    }
}
