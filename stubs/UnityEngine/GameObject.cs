/* Stand-in for Unity's GameObject: a named node holding its components, with its Transform in the scene tree,
   activation (activeSelf/activeInHierarchy), layer and tag. */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject constructing;
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        bool active = true;
        /// <summary>
        /// A plain field with no range check; Unity's layer setter rejects values outside 0 to 31
        /// and logs an error.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tt = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformComponent = (Transform)Create(tt);
            this.components.Add(transformComponent);
            Transform.roots.Add(transformComponent);
            if (components != null) foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        Component Create(Type t)
        {
            var prev = constructing; constructing = this;
            try { var c = (Component)Activator.CreateInstance(t, true); c.gameObject = this; return c; }
            finally { constructing = prev; }
        }

        public Transform transform => transformComponent;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.RefreshTree(transformComponent);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transformComponent)) return transformComponent;
                var swapped = (Transform)Create(type);
                swapped.TakeOver(transformComponent);
                components[0] = swapped; transformComponent = swapped;
                return swapped;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            { Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because it allows only one of its kind."); return null; }
            var c = Create(type);
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        // As Unity: this object is always searched, then the children that are active themselves.
        public T GetComponentInChildren<T>()
        {
            foreach (var c in components) if (c is T x) return x;
            foreach (var ch in transformComponent.children) if (ch.gameObject.activeSelf && ch.gameObject.GetComponentInChildren<T>() is T found) return found;
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(transformComponent, includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(transformComponent, includeInactive, results); }
        static void Collect<T>(Transform t, bool inactive, List<T> into)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x) into.Add(x);
            foreach (var ch in t.children) Collect(ch, inactive, into);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transformComponent; t != null; t = t.parentTransform)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        // Children first, then the components; the object leaves the tree at once.
        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in transformComponent.children.ToArray()) ch.gameObject.DestroyNow();
            for (int i = components.Count - 1; i > 0; i--) components[i].DestroyNow();
            var parent = transformComponent.parentTransform;
            transformComponent.Detach();
            destroyed = true; transformComponent.destroyed = true;
            if (parent != null) Engine.Broadcast(parent.gameObject, "OnTransformChildrenChanged");
        }

        /// <summary>
        /// Only a MeshFilter and a MeshRenderer are added here, while Unity's CreatePrimitive also
        /// adds a collider that matches the shape, such as a BoxCollider for a cube.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }
}
