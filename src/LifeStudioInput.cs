/*
 * Runs the pointer input of the 3D creature editor and one shared mesh. Press, drag, release and
 * scroll events on the studio surface, its handles and its colour picker are forwarded to the
 * DorteRelGame owner or to assigned callbacks, and no editing is done here. Each handle event
 * carries the handle's axis. The colour input reduces the pointer to a 0-to-1 point inside its
 * rectangle. Commit callbacks run on release so that work can follow a finished gesture.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public static class LifePartGeometry
    {
        static Mesh cone;
        /// <summary>
        /// Built on first access and cached, so every caller shares one mesh. Unity's null check
        /// also reports a destroyed mesh as null, which makes it be rebuilt.
        /// </summary>
        public static Mesh Cone
        {
            get
            {
                if (cone != null) return cone;
                const int n = 20;
                // Holds a side ring, a duplicate base ring and one apex per segment, plus the base
                // centre at index n * 3. Because these vertices are separate, the side and the
                // base get their own normals after RecalculateNormals.
                var v = new Vector3[n * 3 + 1];
                var t = new int[n * 6];
                for (int i = 0; i < n; ++i)
                {
                    float a = i * Mathf.PI * 2f / n;
                    v[i] = new Vector3(Mathf.Cos(a) * .5f, -.5f, Mathf.Sin(a) * .5f);
                    v[n + i] = v[i];
                    v[n * 2 + i] = new Vector3(0f, .5f, 0f);
                    int j = (i + 1) % n;
                    int k = i * 6;
                    // The side triangle joins ring vertex i to its own apex copy and to the next
                    // ring vertex, and j wraps to 0 after the last segment.
                    t[k] = i; t[k + 1] = n * 2 + i; t[k + 2] = j;
                    // The base triangle fans from the duplicate ring to the centre vertex at n *
                    // 3.
                    t[k + 3] = n + i; t[k + 4] = n + j; t[k + 5] = n * 2 + n;
                }
                v[n * 3] = new Vector3(0f, -.5f, 0f);
                cone = new Mesh { name = "Life Studio horn" };
                cone.vertices = v; cone.triangles = t; cone.RecalculateNormals();
                cone.RecalculateBounds();
                return cone;
            }
        }
    }

    public class StudioPiece
    {
        public Transform transform;
        public Renderer renderer;
        public string target;
        public string title;
        public LifePart part;
        public Color originalColour;
    }

    // Mouse drag orbits, scroll zooms and a left tap picks a part.
    public class LifeStudioPointer : MonoBehaviour, IPointerDownHandler, IDragHandler,
        IPointerUpHandler, IScrollHandler
    {
        public DorteRelGame owner;
        Vector2 down; bool dragged;
        public void OnPointerDown(PointerEventData e) { down = e.position; dragged = false; }
        public void OnDrag(PointerEventData e)
        {
            // The press counts as a drag only after the pointer moves more than 4 pixels, since 16
            // is 4 squared. Orbit input is still forwarded on every drag event.
            if ((e.position - down).sqrMagnitude > 16f) dragged = true;
            owner.StudioOrbit(e.delta, e.button);
        }
        public void OnPointerUp(PointerEventData e)
        {
            // A pick happens only for a left-button press that stayed within the threshold, so
            // orbiting never selects a part.
            if (!dragged && e.button == PointerEventData.InputButton.Left)
                owner.StudioPick(e.position);
        }
        public void OnScroll(PointerEventData e) { owner.StudioZoom(e.scrollDelta.y); }
    }

    // Runs the commit action when the pointer is released or a drag ends.
    public class LifeStudioCommit : MonoBehaviour, IPointerUpHandler, IEndDragHandler
    {
        public Action commit;
        public void OnPointerUp(PointerEventData e) { if (commit != null) commit(); }
        /// <summary>
        /// Releasing after a drag can raise both pointer-up and end-drag, so commit can run twice
        /// for one gesture.
        /// </summary>
        public void OnEndDrag(PointerEventData e) { if (commit != null) commit(); }
    }

    public class LifeStudioHandle : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public DorteRelGame owner;
        public int axis;
        /// <summary>
        /// The owner receives start, drag and end in that order for this handle's axis. The end
        /// call carries no axis or position.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { owner.StudioHandleStart(axis, e.position); }
        public void OnDrag(PointerEventData e) { owner.StudioHandleDrag(axis, e.position); }
        public void OnPointerUp(PointerEventData e) { owner.StudioHandleEnd(); }
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public class StudioHandleGraphic : MaskableGraphic
    {
        public int kind; // 0 arrow, 1 ring, anything else a square
        /// <summary>
        /// Builds the shape in local pixel units around the pivot, whatever the size of the rect.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper v)
        {
            v.Clear();
            if (kind == 1)
            {
                for (int i = 0; i < 32; ++i)
                {
                    // Each of the 32 segments covers pi/16, and together they close a ring between
                    // radius 9 and radius 13.
                    float a0 = i * Mathf.PI / 16, a1 = (i + 1) * Mathf.PI / 16;
                    Quad(v, new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * 13,
                        new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * 13,
                        new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * 9,
                        new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * 9);
                }
            }
            else if (kind == 0)
            {
                // The shaft is 8 wide and runs from y -12 to 4. The head triangle then runs from y
                // 2 to its tip at 14, overlapping the shaft.
                Quad(v, new Vector2(-4, -12), new Vector2(4, -12), new Vector2(4, 4), new Vector2(-4, 4));
                int start = v.currentVertCount;
                v.AddVert(new Vector3(-12, 2), color, Vector2.zero);
                v.AddVert(new Vector3(12, 2), color, Vector2.zero);
                v.AddVert(new Vector3(0, 14), color, Vector2.zero);
                v.AddTriangle(start, start + 1, start + 2);
            }
            else Quad(v, new Vector2(-10, -10), new Vector2(10, -10), new Vector2(10, 10), new Vector2(-10, 10));
        }
        void Quad(VertexHelper v, Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            int s = v.currentVertCount;
            v.AddVert(a, color, Vector2.zero); v.AddVert(b, color, Vector2.zero);
            v.AddVert(c, color, Vector2.zero); v.AddVert(d, color, Vector2.zero);
            // Two triangles share the diagonal from a to c, so the corners must be given in order
            // around the quad.
            v.AddTriangle(s, s + 1, s + 2); v.AddTriangle(s, s + 2, s + 3);
        }
    }

    // Colour input surface: reports the pointer position as a normalised
    // point inside the rectangle and commits on release.
    public class StudioColourInput : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public Action<Vector2> changed;
        public Action commit;
        void Set(PointerEventData e)
        {
            RectTransform r = (RectTransform)transform; Vector2 p;
            // The pressEventCamera is used so the conversion matches the canvas the press began
            // on. Points outside the rect are clamped, so dragging past an edge pins the value at
            // 0 or 1.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(r, e.position,
                e.pressEventCamera, out p) && changed != null)
                changed(new Vector2(Mathf.Clamp01((p.x - r.rect.xMin) / r.rect.width),
                    Mathf.Clamp01((p.y - r.rect.yMin) / r.rect.height)));
        }
        public void OnPointerDown(PointerEventData e) { Set(e); }
        public void OnDrag(PointerEventData e) { Set(e); }
        /// <summary>
        /// Commits on every release, even when no change was reported.
        /// </summary>
        public void OnPointerUp(PointerEventData e) { if (commit != null) commit(); }
    }

    [Serializable]
    public class LifeTrait
    {
        public string name;
        public string stat;
        public float modifier;
        /// <summary>
        /// The empty constructor leaves name and stat null and modifier 0.
        /// </summary>
        public LifeTrait() { }
        public LifeTrait(string n, string s, float m) { name = n; stat = s; modifier = m; }
    }
}
