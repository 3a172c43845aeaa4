// Stand-in for Unity's player loop (messages, Invoke, coroutines, destruction, cloning): not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Stand-in only: the frame loop, driven by the host and the tests.</summary>
    public static class PlayerLoop
    {
        /// <summary>True until Application.Quit.</summary>
        public static bool IsRunning { get; internal set; } = true;

        /// <summary>One frame: Start (pending), FixedUpdate, Update, due Invokes, coroutines, LateUpdate, then Destroys.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var bs = Engine.behaviours.ToArray();
            foreach (var b in bs)
                if (b.onEnabled && !b.destroyed && !b.started) { b.started = true; Engine.Call(b, "Start"); }
            // FixedUpdate runs exactly once per Step here, whereas Unity runs it on a fixed time
            // step, so zero or several times in one frame.
            foreach (var name in new[] { "FixedUpdate", "Update" })
                foreach (var b in bs)
                    if (b.onEnabled && !b.destroyed && b.started) Engine.Call(b, name);
            foreach (var i in Engine.invokes.Where(i => i.due <= Time.time).ToArray())
            {
                Engine.invokes.Remove(i);
                if (i.target.destroyed) continue;
                if (Engine.Method(i.target.GetType(), i.method, 0) == null)
                    Debug.LogError($"Trying to Invoke method: {i.target.GetType().Name}.{i.method} couldn't be called.");
                else Engine.Call(i.target, i.method);
            }
            foreach (var c in Engine.coroutines.ToArray())
                if (!c.done && c.frame < Time.frameCount) Engine.Advance(c);
            Engine.coroutines.RemoveAll(c => c.done);
            foreach (var b in bs)
                if (b.onEnabled && !b.destroyed && b.started) Engine.Call(b, "LateUpdate");
            Engine.FlushDestroy();
        }

        /// <summary>OnApplicationPause(paused) to every live behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Engine.LiveBehaviours()) Engine.Call(b, "OnApplicationPause", paused);
        }

        /// <summary>For tests: destroys everything at once without messages, clears scenes, Invokes and
        /// coroutines; resets Time, IsRunning, Application.absoluteURL and Application.platform.
        /// Subscribers of sceneLoaded / deepLinkActivated stay.</summary>
        public static void Reset()
        {
            foreach (var g in Engine.objects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            Engine.objects.Clear();
            Engine.behaviours.Clear();
            Engine.invokes.Clear();
            Engine.coroutines.Clear();
            Engine.pendingDestroy.Clear();
            SceneManager.Clear();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            IsRunning = true;
            Application.absoluteURL = "";
            Application.platform = RuntimePlatform.WindowsPlayer;
        }
    }

    internal static class Engine
    {
        internal class Invocation { public MonoBehaviour target; public string method; public float due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            behaviours.ToArray().Where(b => !b.destroyed && b.awoken && b.go.Live);

        internal static IEnumerable<GameObject> Subtree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToArray().SelectMany(c => Subtree(c.gameObject)));

        // ---- messages ----

        /// <summary>The message method by name (also non-public, also of base classes), most derived first.</summary>
        internal static MethodInfo Method(Type type, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, argc), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == argc);
                return methods[(type, name, argc)] = m;
            }
        }

        /// <summary>Calls the message if the behaviour has it; an exception goes to Debug.LogException.</summary>
        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = Method(b.GetType(), name, args.Length);
            if (m != null) Invoke(b, m, args);
        }

        static void Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                // Any message returning an IEnumerator, Awake and Update included, becomes a
                // coroutine here; Unity allows this only for Start and some event messages.
                if (m.Invoke(b, args) is IEnumerator routine && !b.destroyed) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static bool SendTo(MonoBehaviour b, string name, object value)
        {
            var m1 = Method(b.GetType(), name, 1);
            var m0 = Method(b.GetType(), name, 0);
            if (m1 != null && (value != null || m0 == null))
            {
                var p = m1.GetParameters()[0].ParameterType;
                object arg;
                try { arg = Convert(value, p); }
                catch (Exception e) { Debug.LogError($"SendMessage {name}: cannot pass '{value}' as {p.Name}: {e.Message}"); return true; }
                Invoke(b, m1, new[] { arg });
                return true;
            }
            if (m0 == null) return false;
            Invoke(b, m0, new object[0]);
            return true;
        }

        static object Convert(object value, Type p)
        {
            if (value == null) return p.IsValueType ? Activator.CreateInstance(p) : null;
            if (p.IsInstanceOfType(value)) return value;
            var s = value as string;
            if (s != null && p.IsEnum) return Enum.Parse(p, s, true);
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(p) ?? p, CultureInfo.InvariantCulture);
        }

        /// <summary>Awake/OnEnable/OnDisable for the behaviours of g (and its children) whose state changed.</summary>
        internal static void Refresh(GameObject g, bool children = true)
        {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToArray()) Sync(b);
            if (children)
                foreach (Transform c in g.transform) Refresh(c.gameObject);
        }

        internal static void Sync(MonoBehaviour b)
        {
            var g = b.go;
            if (b.destroyed) return;
            bool live = g.activeInHierarchy && !g.InPrefab;
            if (live && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                live = !b.destroyed && g.activeInHierarchy && !g.InPrefab;
            }
            bool on = live && b.enabledField;
            if (on && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable"); }
            else if (!on && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
            if (!live) StopCoroutines(b);
        }

        // ---- coroutines ----

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines) if (c.owner == (object)b) c.done = true;
        }

        /// <summary>Runs the coroutine until its next wait; nested IEnumerators run first.</summary>
        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                switch (c.wait)
                {
                    case WaitForSeconds _ when Time.time < c.due: return;
                    case Coroutine other when !other.done: return;
                }
                c.wait = null;
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = top.Current;
                c.frame = Time.frameCount;
                if (c.wait is WaitForSeconds w) c.due = Time.time + w.seconds;
                return;
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o)
        {
            if (!Object.IsNull(o) && !pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o, true);
            }
        }

        internal static void DestroyNow(Object o, bool messages)
        {
            if (Object.IsNull(o)) return;
            // Destroying a Transform removes its whole GameObject here, whereas Unity refuses and
            // logs an error asking to destroy the GameObject instead.
            if (o is Transform t) o = t.gameObject;
            if (o is GameObject g)
            {
                var all = Subtree(g).ToList();
                var bs = all.SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList();
                if (messages)
                {
                    foreach (var b in bs) if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                    foreach (var b in bs) if (b.awoken) Call(b, "OnDestroy");
                }
                var scene = g.scene;
                g.transform.parentField?.children.Remove(g.transform);
                g.transform.parentField = null;
                g.sceneField = scene;
                foreach (var x in all)
                {
                    x.destroyed = true;
                    foreach (var c in x.components) c.destroyed = true;
                    objects.Remove(x);
                }
                foreach (var b in bs) Forget(b);
            }
            else if (o is MonoBehaviour b)
            {
                if (messages && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                if (messages && b.awoken) Call(b, "OnDestroy");
                b.destroyed = true;
                b.go.components.Remove(b);
                Forget(b);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Forget(MonoBehaviour b)
        {
            behaviours.Remove(b);
            invokes.RemoveAll(i => i.target == (object)b);
            StopCoroutines(b);
        }

        // ---- Instantiate ----

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = (original as GameObject) ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.sceneField = parent ? parent.gameObject.scene : SceneManager.SceneForNewObjects;
            foreach (var pair in map) CopyFields(pair.Key, pair.Value, map, 0);
            foreach (var pair in map.Where(p => p.Key is Transform))
            {
                var from = (Transform)pair.Key;
                var to = (Transform)pair.Value;
                to.children = from.children.Select(ch => (Transform)map[ch]).ToList();
                foreach (var ch in to.children) ch.parentField = to;
            }
            if (parent != null)
            {
                clone.transform.parentField = parent;
                parent.children.Add(clone.transform);
                if (worldPositionStays) clone.transform.position = source.transform.position;
            }
            foreach (var g in Subtree(clone))
            {
                objects.Add(g);
                behaviours.AddRange(g.components.OfType<MonoBehaviour>());
            }
            Refresh(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source);
            map[source] = g;
            foreach (var c in source.components.Where(c => !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, map);
            return g;
        }

        /// <summary>Copies the fields Unity would serialize (public or [SerializeField], and all of the
        /// engine's own), remapping references into the cloned hierarchy.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            if (from is GameObject) return;
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.Clone();
                case string _: return v;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
            }
            var type = v.GetType();
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var x in list) copy.Add(CopyValue(x, map, depth));
                return copy;
            }
            if (type.IsClass && type.IsSerializable && depth < 10 && !(v is Delegate) && !(type.Namespace ?? "").StartsWith("System")
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
