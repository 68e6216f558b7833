/* Stand-in for Unity's Transform: the scene tree (parent, children in sibling order, roots) and local/world
   position, rotation and scale composed through the parent chain. RectTransform (UI) derives from it. */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        // Transforms without a parent, in scene order.
        internal static readonly List<Transform> roots = new List<Transform>();
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        protected Transform() { }

        // Called when the transform changes locally; RectTransform listens to it.
        internal virtual void Changed() { }

        // Puts this transform in the tree place of `old` (used when a RectTransform replaces a Transform).
        internal virtual void TakeOver(Transform old)
        {
            lp = old.lp; lr = old.lr; ls = old.ls;
            parentTransform = old.parentTransform; children = old.children;
            foreach (var c in children) c.parentTransform = this;
            var list = parentTransform != null ? parentTransform.children : roots;
            int i = list.IndexOf(old); if (i >= 0) list[i] = this;
            old.children = new List<Transform>(); old.parentTransform = null; old.destroyed = true;
        }

        internal void Detach() { (parentTransform != null ? parentTransform.children : roots).Remove(this); parentTransform = null; }

        public Vector3 localPosition { get => lp; set { lp = value; Changed(); } }
        public Quaternion localRotation { get => lr; set { lr = value; Changed(); } }
        public Vector3 localScale { get => ls; set { ls = value; Changed(); } }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentTransform == null ? lp : parentTransform.TransformPoint(lp);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? lr : parentTransform.rotation * lr;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// The scales are multiplied axis by axis with no regard to rotation in the chain, whereas
        /// Unity derives lossyScale from the world matrix, so under a rotated parent with
        /// non-uniform scale the two can give different values.
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? ls : Vector3.Scale(parentTransform.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
        public Vector3 TransformPoint(Vector3 p) { var w = lp + lr * Vector3.Scale(ls, p); return parentTransform == null ? w : parentTransform.TransformPoint(w); }
        public Vector3 InverseTransformPoint(Vector3 p) { var l = parentTransform == null ? p : parentTransform.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (l - lp), ls); }
        public Vector3 TransformVector(Vector3 v) { var w = lr * Vector3.Scale(ls, v); return parentTransform == null ? w : parentTransform.TransformVector(w); }
        public Vector3 InverseTransformVector(Vector3 v) { var l = parentTransform == null ? v : parentTransform.InverseTransformVector(v); return Div(Quaternion.Inverse(lr) * l, ls); }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == parentTransform) return;
            for (var t = p; t != null; t = t.parentTransform) if (t == this) { Debug.LogError("A transform can't be parented to its own child."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            var old = parentTransform;
            Detach();
            parentTransform = p;
            (p != null ? p.children : roots).Add(this);
            if (worldPositionStays)
            {
                lr = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                ls = p == null ? ws : Div(ws, p.lossyScale);
                lp = p == null ? wp : p.InverseTransformPoint(wp);
            }
            Changed();
            foreach (var t in GetComponentsInChildren<Transform>(true)) Engine.Broadcast(t.gameObject, "OnTransformParentChanged");
            if (old != null) Engine.Broadcast(old.gameObject, "OnTransformChildrenChanged");
            if (p != null) Engine.Broadcast(p.gameObject, "OnTransformChildrenChanged");
            Engine.RefreshTree(this);
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTransform) if (t == p) return true; return false; }

        // "a/b/c" walks down by child names.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        List<Transform> Siblings => parentTransform != null ? parentTransform.children : roots;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index) { var s = Siblings; s.Remove(this); s.Insert(Mathf.Clamp(index, 0, s.Count), this); Changed(); }
        public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count);
        /// <summary>
        /// Enumerates a copy of the child list taken when the loop starts, so moving children
        /// elsewhere during a foreach still visits each original child; Unity's enumerator reads
        /// children by index as it goes, so reparenting inside the loop can skip some there.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
