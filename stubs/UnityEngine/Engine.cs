/* The stand-in engine's inner loop (no Unity counterpart of its own): sends the MonoBehaviour messages found by
   reflection, keeps Awake/OnEnable/OnDisable/OnDestroy in step with activation, and runs the frame:
   Start, Update, coroutines, LateUpdate, end-of-frame coroutines and the pending Destroy calls. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name, int args)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == name && c.GetParameters().Length == args && !c.IsAbstract) { m = c; break; }
            return messages[(type, name)] = m;
        }

        // Calls the message if the behaviour defines it; an exception is logged as Unity does, and the frame goes on.
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, arg == null ? null : new[] { arg });
                // Any message returning an IEnumerator runs as a coroutine here, Update included,
                // whereas Unity accepts coroutine messages only for some, such as Start, and
                // reports an error for Update.
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Sends to the active and enabled behaviours of one GameObject.
        internal static void Broadcast(GameObject go, string name, object arg = null)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb && mb.onEnabled && !mb.destroyed) Send(mb, name, arg);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Add(mb); Refresh(mb); }
        }

        // Awake once the GameObject is active; OnEnable/OnDisable as the behaviour's state flips; coroutines
        // end when the GameObject goes inactive.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken) { mb.awoken = true; Send(mb, "Awake"); if (mb.destroyed) return; active = mb.gameObject.activeInHierarchy; }
            bool on = active && mb.enabled;
            if (on && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
            else if (!on && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
            if (!active) mb.StopAllCoroutines();
        }

        internal static void RefreshTree(Transform t)
        {
            foreach (var c in t.gameObject.components.ToArray()) if (c is MonoBehaviour mb) Refresh(mb);
            foreach (var ch in t.children.ToArray()) RefreshTree(ch);
        }

        internal static void Destroying(MonoBehaviour mb)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
            if (mb.awoken) Send(mb, "OnDestroy");
            mb.StopAllCoroutines();
            behaviours.Remove(mb);
        }

        // Runs the coroutine until its next yield and notes what it waits on.
        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.Stop(); return; }
                var top = c.stack.Peek(); bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { c.Stop(); Debug.LogException(e); return; }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { c.stack.Push(inner); continue; }
                c.waitingOn = y; c.steppedFrame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return c.steppedFrame < Time.frameCount;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var mb in behaviours.ToArray())
                foreach (var c in mb.coroutines.ToArray())
                    if (!c.done && !mb.destroyed && (endOfFrame ? c.waitingOn is WaitForEndOfFrame : Ready(c))) Step(c);
        }

        internal static void Frame(Action beforeRender)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.onEnabled && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
            foreach (var mb in behaviours.ToArray())
                if (mb.onEnabled && mb.started && !mb.destroyed) Send(mb, "Update");
            RunCoroutines(false);
            foreach (var mb in behaviours.ToArray())
                if (mb.onEnabled && mb.started && !mb.destroyed) Send(mb, "LateUpdate");
            beforeRender();
            RunCoroutines(true);
            // Pending Destroy calls take effect here, after beforeRender and the end-of-frame
            // coroutines, while Unity carries them out after the update loop and before rendering.
            var due = Object.pendingDestroy.FindAll(p => p.Item2 <= Time.time);
            Object.pendingDestroy.RemoveAll(p => p.Item2 <= Time.time);
            foreach (var (o, _) in due) if (o) o.DestroyNow();
        }

        internal static void SendToAll(string name, object arg = null)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.onEnabled && !mb.destroyed) Send(mb, name, arg);
        }
    }
}
