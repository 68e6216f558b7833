/*
 * Confines pointer and keyboard input on each root canvas to its front-most modal. Every enabled
 * UIModalScope063 joins a static list, and Reconcile picks the top one per root with Later (the
 * latest in hierarchy order). When the top changes, Reconcile moves the selection and rewrites the
 * top's arrow-key navigation into explicit links between nearby controls. The previous top gets
 * its original links back. Each scope remembers the selection from before it opened and links to
 * the scope beneath through previousScope, so closing returns focus last-in-first-out. UISymbol063
 * meshes triangles supplied by InterfaceRules063.Symbol.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    // Clips an exact modal, including descendant popups, to the active z-front modal.
    [DisallowMultipleComponent]
    public sealed class UIModalScope063 : MonoBehaviour
    {
        /// <summary>
        /// Caps the RefreshNavigation walk at 4096 visited or queued transforms and 512 linked
        /// controls, which also bounds the quadratic neighbour search.
        /// </summary>
        const int ControlLimit = 512, TransformLimit = 4096;
        /// <summary>
        /// While a scope is top, its navigation is rebuilt at least every 0.3 unscaled seconds,
        /// which catches layout moves that never set dirty.
        /// </summary>
        const float RefreshSeconds = .3f;
        static readonly List<UIModalScope063> scopes = new List<UIModalScope063>();
        /// <summary>
        /// Holds one entry per root that has a top scope, and Reconcile removes the entry once no
        /// scope remains there.
        /// </summary>
        static readonly Dictionary<Transform, RootState> roots = new Dictionary<Transform, RootState>();
        sealed class RootState
        {
            public UIModalScope063 top;
            /// <summary>
            /// Lets LateUpdate skip a second Reconcile in the same frame when nothing is dirty.
            /// </summary>
            public int lastFrame = -1;
        }
        struct NavigationState
        {
            public Navigation original;
            /// <summary>
            /// Keeping the applied value lets RestoreNavigation revert only links still exactly as
            /// this scope set them, so later outside edits survive.
            /// </summary>
            public Navigation applied;
        }
        readonly Dictionary<Selectable, NavigationState> navigation = new Dictionary<Selectable, NavigationState>();
        readonly List<Selectable> controls = new List<Selectable>();
        readonly List<Vector2> centers = new List<Vector2>();
        readonly List<Transform> traversal = new List<Transform>();
        Transform canvasRoot;
        /// <summary>
        /// selectionBeforeOpen is taken at OnEnable, and lastSelection is the last selection inside
        /// the scope, reused when the scope becomes top again.
        /// </summary>
        GameObject selectionBeforeOpen, lastSelection;
        UIModalScope063 previousScope;
        float refreshAt;
        bool dirty = true, registered;

        public static UIModalScope063 Attach(RectTransform root)
        {
            if (root == null) return null;
            UIModalScope063 existing = root.GetComponent<UIModalScope063>();
            return existing != null ? existing : root.gameObject.AddComponent<UIModalScope063>();
        }

        public static bool MayInteract(Transform target)
        {
            if (target == null || !target.gameObject.activeInHierarchy) return false;
            Canvas ownerCanvas = target.GetComponentInParent<Canvas>();
            // A target under a disabled canvas or root canvas never interacts.
            if (ownerCanvas != null && (!ownerCanvas.isActiveAndEnabled || !ownerCanvas.rootCanvas.isActiveAndEnabled)) return false;
            Transform root = RootOf(target);
            // Reconciles first so the answer reflects enables and disables from this frame. With
            // no scope on the root, every target passes.
            Reconcile(root);
            UIModalScope063 scope = TopFor(root);
            return scope == null || target == scope.transform || target.IsChildOf(scope.transform);
        }

        public static void RefreshNow(RectTransform within)
        {
            if (within != null) Reconcile(RootOf(within), force: true);
        }

        public static RectTransform ActiveRoot(Transform within)
        {
            UIModalScope063 scope = within == null ? null : TopFor(RootOf(within));
            return scope == null ? null : scope.transform as RectTransform;
        }

        static Transform RootOf(Transform item)
        {
            Canvas c = item.GetComponentInParent<Canvas>();
            // Uses the root canvas, or the hierarchy root for objects outside a canvas, so scopes
            // on different root canvases never affect each other.
            return c == null ? item.root : c.rootCanvas.transform;
        }

        /// <summary>
        /// A descendant counts as later than its ancestor. Otherwise both are lifted to equal depth
        /// and walked up until they share a parent, and the higher sibling index wins. Example:
        /// panels at sibling indices 2 and 5 under one parent make the one at 5 the front modal.
        /// </summary>
        static bool Later(Transform a, Transform b)
        {
            if (a == b) return false;
            if (a.IsChildOf(b)) return true;
            if (b.IsChildOf(a)) return false;
            int da = 0, db = 0;
            for (Transform value = a; value != null; value = value.parent) da++;
            for (Transform value = b; value != null; value = value.parent) db++;
            while (da > db) { a = a.parent; da--; }
            while (db > da) { b = b.parent; db--; }
            while (a != null && b != null && a.parent != b.parent)
            {
                a = a.parent;
                b = b.parent;
            }
            return a != null && b != null && a.GetSiblingIndex() > b.GetSiblingIndex();
        }

        static UIModalScope063 TopFor(Transform root)
        {
            UIModalScope063 top = null;
            for (int index = 0; index < scopes.Count; index++)
            {
                UIModalScope063 candidate = scopes[index];
                // Skips destroyed, disabled and other-root scopes.
                if (candidate == null || !candidate.isActiveAndEnabled || candidate.canvasRoot != root) continue;
                if (top == null || Later(candidate.transform, top.transform)) top = candidate;
            }
            return top;
        }

        static bool ValidSelection(GameObject value)
        {
            if (value == null || !value.activeInHierarchy) return false;
            Canvas ownerCanvas = value.GetComponentInParent<Canvas>();
            if (ownerCanvas != null && (!ownerCanvas.isActiveAndEnabled || !ownerCanvas.rootCanvas.isActiveAndEnabled)) return false;
            Selectable selectable = value.GetComponent<Selectable>();
            return selectable != null && selectable.IsActive() && selectable.IsInteractable();
        }

        static bool ForeignSelection(GameObject value, Transform root)
        {
            // Reconcile and EnsureSelection leave a foreign selection alone, so a modal on one
            // canvas does not take focus from another canvas.
            return ValidSelection(value) && RootOf(value.transform) != root;
        }

        static bool SelectableNow(GameObject value, UIModalScope063 scope, Transform root)
        {
            if (!ValidSelection(value) || RootOf(value.transform) != root) return false;
            Selectable selectable = value.GetComponent<Selectable>();
            // Inside a scope, a selection must also lie under the scope and not be clipped by a
            // mask.
            if (scope != null && (value.transform != scope.transform && !value.transform.IsChildOf(scope.transform) || !scope.Visible(selectable))) return false;
            return true;
        }

        static void Select(GameObject value)
        {
            UnityEngine.EventSystems.EventSystem system = UnityEngine.EventSystems.EventSystem.current;
            if (system != null && system.currentSelectedGameObject != value) system.SetSelectedGameObject(value);
        }

        GameObject RestoreCandidate(UIModalScope063 next, Transform root)
        {
            UIModalScope063 scope = this;
            // Starts at this scope and walks previousScope up to 32 links, returning the first
            // remembered pre-open selection that is still usable on another canvas or inside next.
            // A null next allows anything on this root. ReferenceEquals lets a destroyed scope,
            // which Unity's == reports as null, still hand on its chain.
            for (int depth = 0; depth < 32 && !ReferenceEquals(scope, null); depth++, scope = scope.previousScope)
                if (ForeignSelection(scope.selectionBeforeOpen, root) || SelectableNow(scope.selectionBeforeOpen, next, root)) return scope.selectionBeforeOpen;
            return null;
        }

        static void Reconcile(Transform root, bool force = false, bool opening = false)
        {
            if (root == null) return;
            RootState state;
            if (!roots.TryGetValue(root, out state))
            {
                // A scope becomes global only when its own enabled transition reconciles.
                if (TopFor(root) == null) return;
                state = new RootState();
                roots.Add(root, state);
            }
            UIModalScope063 top = TopFor(root), previous = state.top;
            if (top != previous)
            {
                GameObject current = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
                // LIFO: the outer scope never inherits inner-scope focus,
                // including inner disable, inner destruction, or outer opening.
                if (previous != null)
                {
                    // Saves the outgoing top's in-scope selection before its navigation is
                    // reverted.
                    if (SelectableNow(current, previous, root)) previous.lastSelection = current;
                    previous.RestoreNavigation();
                }
                state.top = top;
                if (top == null)
                {
                    // An inner close already selected its LIFO outer scope.
                    if (!ForeignSelection(current, root)) Select(previous != null ? previous.RestoreCandidate(null, root) : null);
                    roots.Remove(root);
                    return;
                }
                top.dirty = true;
                // Keeps a foreign selection unless a scope is opening, then keeps a selection
                // already inside the new top, then tries older pre-open selections that fit inside
                // it. Opening drops a foreign pick so the new modal takes focus, and
                // top.lastSelection is the last fallback. A null pick clears focus, and
                // EnsureSelection then picks the first control.
                GameObject candidate = !opening && ForeignSelection(current, root) ? current :
                    SelectableNow(current, top, root) ? current :
                    (previous != null ? previous.RestoreCandidate(top, root) : null);
                if (opening && ForeignSelection(candidate, root)) candidate = null;
                if (candidate == null && SelectableNow(top.lastSelection, top, root)) candidate = top.lastSelection;
                Select(candidate);
                // Forces the new top to rebuild its links at once.
                force = true;
            }
            if (top == null) return;
            if (force || top.dirty || Time.unscaledTime >= top.refreshAt) top.RefreshNavigation();
            top.EnsureSelection(root);
            state.lastFrame = Time.frameCount;
        }

        void OnEnable()
        {
            // These captures run before the add below, so TopFor returns the scope underneath and
            // the selection is the one made outside this scope.
            canvasRoot = RootOf(transform);
            previousScope = TopFor(canvasRoot);
            selectionBeforeOpen = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            if (!scopes.Contains(this)) scopes.Add(this);
            registered = true;
            dirty = true;
            Reconcile(canvasRoot, force: true, opening: true);
        }
        void OnDisable() { Unregister(); }
        void OnDestroy() { Unregister(); }
        void Unregister()
        {
            // OnDisable and OnDestroy both call Unregister, and the flag makes the second call do
            // nothing.
            if (!registered) return;
            registered = false;
            scopes.Remove(this);
            RestoreNavigation();
            // Runs after the removal, so the scope underneath, if any, becomes top and gets focus
            // back.
            Reconcile(canvasRoot, force: true);
            controls.Clear();
            centers.Clear();
            traversal.Clear();
        }
        void OnTransformParentChanged()
        {
            if (!isActiveAndEnabled || !registered) return;
            // A move under another root canvas re-registers the scope as if it had just opened
            // there.
            if (RootOf(transform) != canvasRoot)
            {
                Unregister();
                OnEnable();
                return;
            }
            dirty = true;
        }
        void OnTransformChildrenChanged() { dirty = true; }
        void LateUpdate()
        {
            if (canvasRoot == null) return;
            RootState state;
            // Skips when MayInteract or another caller has already reconciled this frame and
            // nothing is dirty.
            if (roots.TryGetValue(canvasRoot, out state) && state.lastFrame == Time.frameCount && !dirty) return;
            Reconcile(canvasRoot);
        }

        bool Visible(Selectable control)
        {
            RectTransform rect = control.transform as RectTransform;
            if (rect == null) return false;
            Vector3 world = rect.TransformPoint(rect.rect.center);
            // Tests the control's centre against each enabled RectMask2D or Mask ancestor up to
            // and including the scope itself. A control scrolled outside a masked viewport is left
            // out of navigation and selection.
            for (Transform parent = rect.parent; parent != null; parent = parent.parent)
            {
                RectMask2D mask = parent.GetComponent<RectMask2D>();
                Mask stencil = parent.GetComponent<Mask>();
                if ((mask != null && mask.isActiveAndEnabled) || (stencil != null && stencil.isActiveAndEnabled))
                {
                    RectTransform parentRect = parent as RectTransform;
                    if (parentRect != null && !parentRect.rect.Contains(parentRect.InverseTransformPoint(world))) return false;
                }
                if (parent == transform) break;
            }
            return true;
        }

        void RestoreNavigation()
        {
            foreach (KeyValuePair<Selectable, NavigationState> state in navigation)
                if (state.Key != null && state.Key.navigation.Equals(state.Value.applied)) state.Key.navigation = state.Value.original;
            navigation.Clear();
        }

        void RefreshNavigation()
        {
            RestoreNavigation();
            controls.Clear();
            centers.Clear();
            traversal.Clear();
            traversal.Add(transform);
            int visited = 0;
            // Depth-first walk with an explicit stack. Children are pushed in reverse, so they are
            // popped, and controls listed, in hierarchy order.
            while (traversal.Count > 0 && visited++ < TransformLimit && controls.Count < ControlLimit)
            {
                int last = traversal.Count - 1;
                Transform current = traversal[last];
                traversal.RemoveAt(last);
                if (current == null || !current.gameObject.activeInHierarchy) continue;
                Selectable selectable = current.GetComponent<Selectable>();
                if (selectable != null && selectable.IsActive() && selectable.IsInteractable() && selectable.navigation.mode != Navigation.Mode.None && Visible(selectable))
                {
                    controls.Add(selectable);
                    RectTransform rect = (RectTransform)current;
                    // Centres are stored in the scope's local space, so directions compare in one
                    // frame despite nested scaling.
                    centers.Add(transform.InverseTransformPoint(rect.TransformPoint(rect.rect.center)));
                }
                for (int child = current.childCount - 1; child >= 0 && traversal.Count < TransformLimit; child--) traversal.Add(current.GetChild(child));
            }
            for (int index = 0; index < controls.Count; index++)
            {
                Selectable selectable = controls[index];
                Navigation original = selectable.navigation;
                Navigation modal = original;
                // Explicit links point only at controls inside the scope. A direction with no
                // neighbour gets a null link, so that arrow key does not move the selection.
                modal.mode = Navigation.Mode.Explicit;
                modal.selectOnLeft = Neighbour(index, Vector2.left);
                modal.selectOnRight = Neighbour(index, Vector2.right);
                modal.selectOnUp = Neighbour(index, Vector2.up);
                modal.selectOnDown = Neighbour(index, Vector2.down);
                navigation[selectable] = new NavigationState { original = original, applied = modal };
                selectable.navigation = modal;
            }
            traversal.Clear();
            dirty = false;
            refreshAt = Time.unscaledTime + RefreshSeconds;
        }

        Selectable Neighbour(int origin, Vector2 direction)
        {
            int best = -1;
            float bestScore = 0;
            for (int index = 0; index < controls.Count; index++)
            {
                if (index == origin) continue;
                Vector2 delta = centers[index] - centers[origin];
                float along = Vector2.Dot(delta, direction);
                if (along <= .001f) continue;
                // The score is distance along the direction divided by squared distance, which
                // favours near and aligned controls. Example: going right from (0,0), (5,0) scores
                // 0.2, (10,0) scores 0.1 and (10,10) scores 0.05. Controls 0.001 or less ahead are
                // ignored.
                float score = along / Mathf.Max(.001f, delta.sqrMagnitude);
                if (score > bestScore) { best = index; bestScore = score; }
            }
            return best >= 0 ? controls[best] : null;
        }

        void EnsureSelection(Transform root)
        {
            GameObject current = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            if (ForeignSelection(current, root)) return;
            if (SelectableNow(current, this, root))
            {
                lastSelection = current;
                Selectable selectable = current.GetComponent<Selectable>();
                // A selected control left out of the rebuilt links gets mode None, so arrows
                // cannot move focus out of the scope. Its original navigation is recorded for
                // RestoreNavigation.
                if (!navigation.ContainsKey(selectable) && selectable.navigation.mode != Navigation.Mode.None)
                {
                    Navigation original = selectable.navigation;
                    Navigation none = original;
                    none.mode = Navigation.Mode.None;
                    navigation[selectable] = new NavigationState { original = original, applied = none };
                    selectable.navigation = none;
                }
                return;
            }
            // When the current selection is not usable here, the fallback is lastSelection, then
            // the first usable control in hierarchy order, or null when none is found.
            GameObject fallback = SelectableNow(lastSelection, this, root) ? lastSelection : null;
            if (fallback == null)
                for (int index = 0; index < controls.Count; index++)
                    if (controls[index] != null && SelectableNow(controls[index].gameObject, this, root)) { fallback = controls[index].gameObject; break; }
            Select(fallback);
            lastSelection = fallback;
        }
    }

    public static class NativeUIRenderer063
    {
        public static T Add<T>(RectTransform rect) where T : Graphic
        {
            GameObject gameObject = rect.gameObject;
            // Adds a CanvasRenderer only if one is missing. A new T is added on every call.
            if (gameObject.GetComponent<CanvasRenderer>() == null) gameObject.AddComponent<CanvasRenderer>();
            return gameObject.AddComponent<T>();
        }
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    [AddComponentMenu("DorteRel/UI/Symbol")]
    public sealed class UISymbol063 : MaskableGraphic
    {
        [SerializeField] UISymbolKind063 kind;
        public UISymbolKind063 Kind
        {
            get { return kind; }
            // Setting the same kind skips the mesh rebuild.
            set { if (kind == value) return; kind = value; SetVerticesDirty(); }
        }

        protected override void OnPopulateMesh(VertexHelper helper)
        {
            helper.Clear();
            Rect rect = GetPixelAdjustedRect();
            float size = Mathf.Min(rect.width, rect.height);
            // Draws in the largest square centred in the rect. Example: a 100×60 rect gives a 60
            // square offset 20 from the left. Symbol coordinates are scaled by size from the
            // square's lower-left corner, so (1,1) is its top-right.
            Vector2 origin = rect.center - Vector2.one * size * .5f;
            InterfaceRules063.Symbol(kind, (ax, ay, bx, by, cx, cy) =>
            {
                int index = helper.currentVertCount;
                helper.AddVert(new Vector3(origin.x + ax * size, origin.y + ay * size, 0), color, Vector2.zero);
                helper.AddVert(new Vector3(origin.x + bx * size, origin.y + by * size, 0), color, Vector2.zero);
                helper.AddVert(new Vector3(origin.x + cx * size, origin.y + cy * size, 0), color, Vector2.zero);
                // Each callback call adds three vertices in the graphic's color with zero UVs and
                // one triangle.
                helper.AddTriangle(index, index + 1, index + 2);
            });
        }
    }
}
