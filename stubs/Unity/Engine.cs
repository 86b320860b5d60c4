// Stand-in for the Unity engine: the player loop (frames, callbacks, coroutines, pending destroys) and the small
// host-side API that the example and the tests use to drive it. No engine code is here; only what src/ rests on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float s) { seconds = s; } }
    public class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
    }

    /// <summary>The host side of the stand-in: runs frames, feeds input, registers resources.</summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static HashSet<Animation> animations = new HashSet<Animation>();
        internal static void animate(Animation a) => animations.Add(a);

        /// <summary>Simulated seconds a frame lasts.</summary>
        public static float frameTime = 1f / 30f;
        public static bool quitRequested;

        /// <summary>Forgets every object, resource, setting and input: a fresh engine.</summary>
        public static void Reset()
        {
            roots.Clear(); behaviours.Clear(); animations.Clear(); coroutines.Clear(); pendingDestroy.Clear(); resources.Clear();
            quitRequested = false;
            Time.reset(); Input.reset(); GUI.reset(); Screen.width = 1024; Screen.height = 768;
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.openedUrls.Clear();
            PlayerPrefs.reload();
            Handheld.played.Clear();
            AndroidJavaObject.calls.Clear();
            AssetBundle.onLoadAsset = null;
            EventSystems.EventSystem.current = null;
        }

        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) markAsset(go);
            asset.name = asset.name == "" ? path.Substring(path.LastIndexOf('/') + 1) : asset.name;
            resources[path] = asset;
        }

        /// <summary>A GameObject that is an asset (a prefab): not in the scene, its behaviours do not run.</summary>
        public static GameObject Asset(string name)
        {
            var go = new GameObject(name);
            markAsset(go);
            return go;
        }
        static void markAsset(GameObject go)
        {
            go.isAsset = true;
            roots.Remove(go);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            // No FixedUpdate or physics step runs in these frames, unlike Unity, which calls
            // FixedUpdate at its fixed time step.
            Time.advance(frameTime);
            foreach (var b in live()) if (!b.started && running(b)) { b.started = true; callNamed(b, "Start"); }
            foreach (var b in live()) if (running(b)) callNamed(b, "Update");
            resumeCoroutines(false);
            foreach (var a in animations.ToArray()) { if (a.destroyed) animations.Remove(a); else if (running(a)) a.tick(); }
            foreach (var b in live()) if (running(b)) callNamed(b, "LateUpdate");
            // OnGUI runs once per frame here; Unity can call it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var b in live()) if (running(b)) callNamed(b, "OnGUI");
            GUI.endFrame();
            resumeCoroutines(true);
            Input.endFrame();
            flushDestroys();
        }

        internal static IEnumerable<MonoBehaviour> live() => behaviours.ToArray().Where(b => !b.destroyed);
        internal static bool inScene(GameObject go) => !go.destroyed && !go.transform.root.gameObject.isAsset;
        internal static bool running(Behaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && inScene(b.gameObject);

        internal static IEnumerable<GameObject> sceneObjects()
        {
            var list = new List<GameObject>();
            foreach (var r in roots.ToArray()) if (!r.destroyed && !r.isAsset) walk(r, list);
            return list;
        }
        static void walk(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform) if (!c.gameObject.destroyed) walk(c.gameObject, list);
        }

        // ---- activation ----
        internal static Dictionary<MonoBehaviour, bool> snapshotActive(GameObject go)
        {
            var d = new Dictionary<MonoBehaviour, bool>();
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) d[b] = running(b);
            return d;
        }
        internal static void activationChanged(GameObject go, Dictionary<MonoBehaviour, bool> before)
        {
            foreach (var kv in before)
            {
                bool now = running(kv.Key);
                // Awake is given here only to a behaviour that is also enabled; Unity also calls
                // Awake on a disabled script once its GameObject becomes active.
                if (now && !kv.Key.awoken && kv.Key.gameObject.activeInHierarchy) awake(kv.Key);
                if (now != kv.Value) { if (now) callNamed(kv.Key, "OnEnable"); else disabled(kv.Key); }
            }
        }
        internal static void enabledChanged(Behaviour b, bool was)
        {
            if (b is MonoBehaviour m && running(m) != was) { if (was) disabled(m); else callNamed(m, "OnEnable"); }
        }
        static void disabled(MonoBehaviour m)
        {
            callNamed(m, "OnDisable");
            if (!m.gameObject.activeInHierarchy) stopCoroutines(m);
        }
        static void awake(MonoBehaviour m)
        {
            m.awoken = true;
            callNamed(m, "Awake");
        }
        internal static void componentAdded(Component c)
        {
            if (!(c is MonoBehaviour m)) return;
            behaviours.Add(m);
            if (inScene(m.gameObject) && m.gameObject.activeInHierarchy)
            {
                awake(m);
                if (running(m)) callNamed(m, "OnEnable");
            }
        }

        // ---- calls ----
        internal static MethodInfo findMethod(Type t, string name, int args)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) return m;
            }
            return null;
        }
        static void callNamed(MonoBehaviour b, string name)
        {
            var m = findMethod(b.GetType(), name, 0);
            if (m == null) return;
            if (m.ReturnType == typeof(IEnumerator)) { b.StartCoroutine((IEnumerator)call(b, m, new object[0])); return; }
            call(b, m, new object[0]);
        }
        internal static object call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- coroutines ----
        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            step(c);
            return c;
        }
        internal static void stopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
        internal static void stopCoroutines(MonoBehaviour m) { foreach (var c in coroutines.Where(c => c.owner == m).ToArray()) stopCoroutine(c); }

        static bool ready(Coroutine c, bool endOfFrame)
        {
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case WWW w: return w.isDone;
                default: return !endOfFrame;
            }
        }
        static void resumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { stopCoroutine(c); continue; }
                if (ready(c, endOfFrame)) step(c);
            }
        }
        static void step(Coroutine c)
        {
            while (c.stack.Count > 0 && !c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; c.stack.Clear(); }
                if (!more) { c.stack.TryPop(out _); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                if (y is Coroutine other && other.done) continue;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }

        // ---- destroy ----
        internal static void destroyLater(Object o, float delay)
        {
            if (ReferenceEquals(o, null)) return;
            pendingDestroy.Add((o, Time.time + delay));
        }
        static void flushDestroys()
        {
            foreach (var p in pendingDestroy.ToArray())
            {
                if (p.at > Time.time + 1e-4f) continue;
                pendingDestroy.Remove(p);
                destroyNow(p.obj);
            }
        }
        internal static void destroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (running(b)) callNamed(b, "OnDisable");
                    if (b.awoken) callNamed(b, "OnDestroy");
                    stopCoroutines(b);
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else roots.Remove(go);
                markDestroyed(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (running(b)) callNamed(b, "OnDisable");
                    stopCoroutines(b);
                    behaviours.Remove(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }
        static void markDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; if (c is MonoBehaviour b) behaviours.Remove(b); }
            foreach (var t in go.transform.children) markDestroyed(t.gameObject);
        }

        // ---- instantiate ----
        internal static Object instantiate(Object original, Transform parent)
        {
            if (original is GameObject go) return cloneGameObject(go, parent);
            if (original is Component comp) return cloneGameObject(comp.gameObject, parent).GetComponent(comp.GetType());
            // Any other object is copied by MemberwiseClone, a shallow copy, so a Material clone
            // shares its property dictionaries with the original; Unity's copy gets its own data.
            var copy = (Object)memberwise.Invoke(original, null);
            copy.destroyed = false;
            return copy;
        }
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject cloneGameObject(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = cloneTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var kv in map) if (kv.Key is Component src && !(src is Transform)) copyFields(src, (Component)kv.Value, map);
            var before = snapshotActive(copy);
            foreach (var k in before.Keys.ToList()) before[k] = false;
            copy.isAsset = false;
            roots.Add(copy);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var b in copy.GetComponentsInChildren<MonoBehaviour>(true)) behaviours.Add(b);
            activationChanged(copy, before);
            return copy;
        }
        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
            go.name = src.name;
            go.components = new List<Component>();
            typeof(GameObject).GetField("_active", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, src.activeSelf);
            go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            map[src] = go;
            // Every clone gets a RectTransform even where the source has a plain Transform; Unity
            // keeps the source's Transform type.
            var t = new RectTransform { gameObject = go };
            var st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform sr) { t.anchoredPosition = sr.anchoredPosition; t.sizeDelta = sr.sizeDelta; }
            go.components.Add(t);
            map[st] = t;
            foreach (var c in src.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.children.ToArray())
            {
                if (child.gameObject.destroyed) continue;
                var cc = cloneTree(child.gameObject, map);
                cc.transform._parent = t;
                t.children.Add(cc.transform);
            }
            return go;
        }
        static void copyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field is copied, whether public, private, serialized or not;
                    // Unity's Instantiate copies only serialized fields and leaves the others at
                    // their initial values.
                    if (f.Name == "awoken" || f.Name == "started") continue;
                    object v = f.GetValue(src);
                    // Only a field that points straight at an object of the cloned tree is
                    // redirected to its copy; references inside arrays or lists still point to the
                    // original, while Unity remaps those too.
                    if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                    else if (v is Events.UnityEventBase) continue;
                    f.SetValue(dst, v);
                }
            }
        }
    }
}
