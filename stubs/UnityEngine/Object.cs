/* Stand-in for Unity's Object: names, ids, the Unity null rule (a destroyed object equals null and is false),
   Destroy at the end of the frame, DestroyImmediate and FindAnyObjectByType. */
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public struct EntityId : IEquatable<EntityId>
    {
        readonly int value;
        internal EntityId(int value) { this.value = value; }
        public bool Equals(EntityId o) => value == o.value;
        public override bool Equals(object o) => o is EntityId e && Equals(e);
        public override int GetHashCode() => value;
        public override string ToString() => value.ToString();
    }

    public class Object
    {
        static int lastId;
        internal readonly int id = Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string objectName = "";
        // (object, time it goes) for Destroy; done by the frame loop after LateUpdate.
        internal static readonly List<(Object, float)> pendingDestroy = new List<(Object, float)>();

        public string name
        {
            get => this is Component c && c.gameObject is GameObject g ? g.name : objectName;
            set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else objectName = value; }
        }
        public EntityId GetEntityId() => new EntityId(id);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if ((object)obj != null) pendingDestroy.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() => destroyed = true;

        // Live objects of type T on active GameObjects, walking the scene's roots in order.
        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var root in Transform.roots.ToArray())
                foreach (var c in root.GetComponentsInChildren<Component>())
                    if (c is T t) return t;
            return null;
        }
    }
}
