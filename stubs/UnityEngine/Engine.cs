// Stand-in for Unity's engine (UnityEngine): the player loop that runs frames, the lifecycle messages, coroutines, Invoke, Destroy, Instantiate and the scene-data placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_name;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal int m_wait;          // 0 next frame, 1 scaled time, 2 end of frame, 3 fixed update, 4 other
        internal int m_frame;
        internal float m_until;
        internal object m_waitFor;
    }

    // Runs the engine frame by frame; the Player (and tests through it) call Step.
    public static class EngineLoop
    {
        /// <summary>
        /// Each Step moves the clock forward by this fixed 1/30 second, so one second of game time
        /// is always 30 frames. In Unity, Time.deltaTime is measured for each frame and varies.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Component> s_fillQueue = new List<Component>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static int s_loading;
        static int s_fillDepth;
        internal static int s_loadingScene;
        internal static int s_activeScene;

        internal static bool Loading { get { return s_loading > 0; } }
        internal static int NewObjectScene { get { return s_loading > 0 ? s_loadingScene : s_activeScene; } }
        internal static void Register(GameObject go) { s_objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() { foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed) yield return go; }

        // ---------------------------------------------------------------- frames
        public static void Step()
        {
            Time.Advance(FrameTime);
            // FixedUpdate runs exactly once per Step and uses the same time step as the frame.
            // Unity runs FixedUpdate zero or more times a frame, on its own fixed timestep set by
            // Time.fixedDeltaTime.
            foreach (MonoBehaviour b in Behaviours()) if (b.m_started) Call(b, "FixedUpdate");
            Resume(3);
            foreach (MonoBehaviour b in Behaviours()) if (!b.m_started && b.m_awoken && b.m_on)
                {
                    b.m_started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator && b.m_on) StartCoroutine(b, (IEnumerator)r, null);
                }
            foreach (MonoBehaviour b in Behaviours()) if (b.m_started) Call(b, "Update");
            Resume(0);
            RunInvokes();
            foreach (MonoBehaviour b in Behaviours()) if (b.m_started) Call(b, "LateUpdate");
            SceneManagement.SceneManager.ProcessLoads();
            Resume(2);
            RunDestroys();
            Input.EndFrame();
            PlayerPrefs.Flush();
        }

        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        // Back to an empty world (a new start in the same process): every object destroyed, nothing pending, the clock at zero.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed && go.transform.parent == null) DestroyNow(go);
            s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear(); s_fillQueue.Clear();
            s_loading = 0; s_activeScene = 0;
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Application.isQuitRequested = false;
            Input.EndFrame();
        }

        // The application ends: OnApplicationQuit on every behaviour, and the prefs are saved.
        public static void Quit()
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray()) if (!b.m_destroyed) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // The application goes to the background (true) or comes back (false): OnApplicationPause on every active behaviour.
        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours()) CallByName(b, "OnApplicationPause", paused);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
                if (!b.m_destroyed && !b.m_pendingDestroy && b.m_on) yield return b;
        }

        // ---------------------------------------------------------------- reflection calls
        static MethodInfo Method(Type t, string name, int args)
        {
            string key = t.FullName + "|" + name + "|" + args;
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                foreach (MethodInfo mi in x.GetMethods(All | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && (mi.GetParameters().Length == args || args < 0 && mi.GetParameters().Length <= 1)) { m = mi; break; }
            s_methods[key] = m;
            return m;
        }

        internal static object Call(object target, string name)
        {
            MethodInfo m = Method(target.GetType(), name, 0);
            return m == null ? null : Invoke(m, target, null);
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static bool CallByName(object target, string name, object value)
        {
            MethodInfo m = Method(target.GetType(), name, -1);
            if (m == null) return false;
            Invoke(m, target, m.GetParameters().Length == 0 ? null : new object[] { value });
            return true;
        }

        internal static object CallForResult(object target, string name, object value)
        {
            MethodInfo m = Method(target.GetType(), name, -1);
            return m == null ? null : Invoke(m, target, m.GetParameters().Length == 0 ? null : new object[] { value });
        }

        // ---------------------------------------------------------------- lifecycle
        internal static Component AddComponent(GameObject go, Type t, bool fill)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError("AddComponent: invalid type " + t); return null; }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { rc.m_Type0, rc.m_Type1 })
                    if (r != null && go.GetComponent(r) == null && !r.IsAbstract) AddComponent(go, r, fill);
            Component c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour && !go.m_asset) s_behaviours.Add((MonoBehaviour)c);
            if (fill)
            {
                if (s_loading > 0) s_fillQueue.Add(c);
                else Fill(c);
            }
            if (s_loading == 0 && c is MonoBehaviour && !go.m_asset) RefreshOne((MonoBehaviour)c);
            return c;
        }

        // Brings every behaviour under go in line with its object's activity: Awake, OnEnable, OnDisable.
        internal static void Refresh(GameObject go)
        {
            if (s_loading > 0 || go.m_asset || go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour) RefreshOne((MonoBehaviour)c);
            foreach (Transform ch in go.transform.m_children.ToArray()) Refresh(ch.gameObject);
        }

        internal static void Enabled(MonoBehaviour b) { if (s_loading == 0 && !b.gameObject.m_asset) RefreshOne(b); }

        static void RefreshOne(MonoBehaviour b)
        {
            if (b.m_destroyed) return;
            GameObject go = b.gameObject;
            if (go.activeInHierarchy && !b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            bool active = go.activeInHierarchy;
            bool on = active && b.m_enabled && !b.m_destroyed;
            if (on && !b.m_on) { b.m_on = true; Call(b, "OnEnable"); }
            else if (!on && b.m_on) { b.m_on = false; Call(b, "OnDisable"); }
            if (!active && b.m_awoken) StopCoroutines(b, x => true);
        }

        internal static void BeginLoad(int scene) { s_loading++; s_loadingScene = scene; }
        internal static void EndLoad(int count)
        {
            if (--s_loading > 0) return;
            for (int i = 0; i < s_fillQueue.Count; i++) Fill(s_fillQueue[i]);
            s_fillQueue.Clear();
            for (int i = count; i < s_objects.Count; i++)
                if (s_objects[i].transform.parent == null) Refresh(s_objects[i]);
        }
        internal static int ObjectCount { get { return s_objects.Count; } }

        // ---------------------------------------------------------------- find
        internal static IEnumerable<Object> FindAll(Type t)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || go.m_pendingDestroy || !go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (t.IsInstanceOfType(c) && !c.m_pendingDestroy) yield return c;
            }
        }

        // ---------------------------------------------------------------- destroy
        internal static void Destroy(Object o, float t)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            if (t <= 0f)
            {
                o.m_pendingDestroy = true;
                GameObject go = o as GameObject;
                if (go != null) foreach (Transform c in go.transform.m_children) MarkPending(c.gameObject);
            }
            s_destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }
        static void MarkPending(GameObject go)
        {
            go.m_pendingDestroy = true;
            foreach (Transform c in go.transform.m_children) MarkPending(c.gameObject);
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_destroys.ToArray())
                if (d.Value <= Time.time + 1e-4f) { s_destroys.Remove(d); DestroyNow(d.Key); }
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            GameObject go = o as GameObject;
            Component comp = o as Component;
            if (comp is Transform) { go = comp.gameObject; comp = null; }
            if (go != null)
            {
                if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
                Teardown(go);
            }
            else if (comp != null)
            {
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null) Gone(b);
                comp.m_destroyed = true;
                if (comp.gameObject != null) comp.gameObject.m_components.Remove(comp);
            }
            else o.m_destroyed = true;
        }

        static void Teardown(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.m_on) { b.m_on = false; Call(b, "OnDisable"); }
            }
            foreach (Transform ch in go.transform.m_children.ToArray()) Teardown(ch.gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null) Gone(b);
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
        }

        static void Gone(MonoBehaviour b)
        {
            if (b.m_on) { b.m_on = false; Call(b, "OnDisable"); }
            if (b.m_awoken) Call(b, "OnDestroy");
            StopCoroutines(b, x => true);
            CancelInvoke(b, null);
            s_behaviours.Remove(b);
            b.m_destroyed = true;
        }

        // Destroys every root that belongs to the scene (or, with -2, every root not kept by DontDestroyOnLoad).
        internal static void DestroyScene(int scene)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null && (scene == -2 ? go.m_scene != -1 : go.m_scene == scene)) DestroyNow(go);
        }
        internal static IEnumerable<GameObject> Roots(int scene)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null && go.m_scene == scene) yield return go;
        }

        // ---------------------------------------------------------------- invoke
        internal static void Invoke(MonoBehaviour b, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { owner = b, method = method, time = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour b, string method) { s_invokes.RemoveAll(i => i.owner == (object)b && (method == null || i.method == method)); }
        static void RunInvokes()
        {
            foreach (Invocation i in s_invokes.ToArray())
            {
                if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
                if (i.time > Time.time + 1e-4f || !s_invokes.Contains(i)) continue;
                if (i.repeat > 0) i.time += i.repeat; else s_invokes.Remove(i);
                if (!CallByName(i.owner, i.method, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.gameObject.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = b, m_root = routine, m_name = name };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (c.m_owner == (object)b && which(c)) { c.m_done = true; s_coroutines.Remove(c); }
        }

        static void Resume(int kind)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; s_coroutines.Remove(c); continue; }
                bool go;
                if (kind == 0)
                {
                    switch (c.m_wait)
                    {
                        case 0: go = c.m_frame < Time.frameCount; break;
                        case 1: go = c.m_frame < Time.frameCount && Time.time + 1e-4f >= c.m_until; break;
                        case 4:
                            Coroutine w = c.m_waitFor as Coroutine;
                            AsyncOperation op = c.m_waitFor as AsyncOperation;
                            go = w != null ? w.m_done : op == null || op.isDone;
                            break;
                        default: go = false; break;
                    }
                }
                else go = c.m_wait == kind;
                if (go) Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; c.m_stack.Clear(); }
                if (c.m_done) return;
                if (!moved)
                {
                    if (c.m_stack.Count > 0) c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; s_coroutines.Remove(c); return; }
                    continue;
                }
                object y = top.Current;
                c.m_frame = Time.frameCount;
                c.m_waitFor = null;
                if (y is IEnumerator) { c.m_stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) { c.m_wait = 1; c.m_until = Time.time + ((WaitForSeconds)y).m_seconds; }
                else if (y is WaitForEndOfFrame) c.m_wait = 2;
                else if (y is WaitForFixedUpdate) c.m_wait = 3;
                else if (y is Coroutine || y is AsyncOperation) { c.m_wait = 4; c.m_waitFor = y; }
                else c.m_wait = 0;
                return;
            }
        }

        // ---------------------------------------------------------------- scene data placeholders
        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static IEnumerable<FieldInfo> GameFields(Type t)
        {
            Assembly engine = typeof(EngineLoop).Assembly;
            for (Type x = t; x != null && x.Assembly != engine; x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(All | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        // Fills the serialized fields still null as an empty scene would.
        internal static void Fill(Component c)
        {
            if (c.m_destroyed) return;
            s_fillDepth++;
            try { FillObject(c, c.GetType(), c.gameObject, 0); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            finally { s_fillDepth--; }
        }

        static void FillObject(object target, Type t, GameObject owner, int depth)
        {
            foreach (FieldInfo f in GameFields(t))
            {
                if (f.GetValue(target) != null) continue;
                object v = Placeholder(f.FieldType, f.Name, owner, depth);
                if (v != null) f.SetValue(target, v);
            }
        }

        static object Placeholder(Type ft, string name, GameObject owner, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            // A null GameObject field gets a new blank child of the owner, named after the field.
            // A null component field gets a component on such a child. This continues until the
            // fill depth reaches 8. In Unity, a reference field left unassigned in a scene stays
            // null and gets no object.
            if (ft == typeof(GameObject)) return s_fillDepth < 8 ? Child(owner, name).gameObject : null;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // Before making a child, the stub takes a component of the field's type from the
                // nearest parent of the owner that has one. Unity never fills a serialized
                // reference this way.
                if (ft != typeof(Transform))
                    for (Transform p = owner.transform.parent; p != null; p = p.parent)
                    {
                        Component found = p.gameObject.GetComponent(ft);
                        if (found != null) return found;
                    }
                if (ft.IsAbstract || s_fillDepth >= 8) return null;
                GameObject child = Child(owner, name).gameObject;
                return ft == typeof(Transform) ? child.transform : child.GetComponent(ft) ?? AddComponent(child, ft, true);
            }
            if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                && ft.GetConstructor(Type.EmptyTypes) != null && depth < 7)
            {
                object o = Activator.CreateInstance(ft);
                FillObject(o, ft, owner, depth + 1);
                return o;
            }
            return null;
        }

        static Transform Child(GameObject owner, string name)
        {
            GameObject go = new GameObject(name, owner);
            go.m_blank = true;
            if (s_loading == 0) Refresh(go);
            return go.transform;
        }

        // ---------------------------------------------------------------- instantiate
        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            // A null original is logged and gives null in this stub. Unity throws an
            // ArgumentException with this message instead.
            if (original == null) { Debug.LogError("The Object you want to instantiate is null."); return null; }
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null)
            {
                // An Object that has no GameObject, such as a ScriptableObject, is copied with
                // MemberwiseClone. Its arrays, lists and nested objects stay shared with the
                // original, and no reference is remapped. Unity copies such an object through its
                // serialized data instead.
                Object copy = (Object)s_memberwiseClone.Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefEq());
            List<Component> made = new List<Component>();
            GameObject clone = CloneTree(srcGo, null, map, made);
            clone.name = srcGo.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
            clone.transform.SetParent(parent, false);
            clone.m_scene = s_loading > 0 ? s_loadingScene : s_activeScene;
            if (placed) { clone.transform.position = position; clone.transform.rotation = rotation; }
            else
            {
                clone.transform.localPosition = srcGo.transform.localPosition;
                clone.transform.localRotation = srcGo.transform.localRotation;
            }
            clone.transform.localScale = srcGo.transform.localScale;
            foreach (Component c in made)
            {
                if (s_loading > 0) s_fillQueue.Add(c); else Fill(c);
            }
            Refresh(clone);
            Object result;
            map.TryGetValue(original, out result);
            return result;
        }

        class RefEq : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<Component> made)
        {
            GameObject go = new GameObject(src.name, parent);
            go.m_activeSelf = src.m_activeSelf;
            go.m_blank = src.m_blank;
            go.tag = src.tag; go.layer = src.layer;
            Transform t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            map[src] = go; map[src.transform] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                if (n is Behaviour) ((Behaviour)n).m_enabled = ((Behaviour)c).m_enabled;
                go.m_components.Add(n);
                if (n is MonoBehaviour) s_behaviours.Add((MonoBehaviour)n);
                map[c] = n;
                made.Add(n);
            }
            foreach (Transform ch in src.transform.m_children) CloneTree(ch.gameObject, go, map, made);
            return go;
        }

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(EngineLoop).Assembly;
            for (Type x = src.GetType(); x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component); x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsInitOnly || !Copyable(f.FieldType)) continue;
                    if (x.Assembly != engine && !Serialized(f)) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
        }

        // What Unity serializes, and so copies: plain values, strings, engine objects, arrays, lists and [Serializable] classes.
        static bool Copyable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", All);
        static int s_copyDepth;

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : v; }
            Array a = v as Array;
            if (a != null)
            {
                Array n = (Array)a.Clone();
                if (n.Rank == 1 && !a.GetType().GetElementType().IsValueType) for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                return n;
            }
            IList l = v as IList;
            if (l != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) n.Add(Remap(e, map));
                return n;
            }
            if (v != null && v.GetType().IsClass && v.GetType() != typeof(string) && v.GetType().IsDefined(typeof(SerializableAttribute), false) && s_copyDepth < 7)
            {
                object n = s_memberwiseClone.Invoke(v, null);
                s_copyDepth++;
                try
                {
                    foreach (FieldInfo f in n.GetType().GetFields(All))
                        if (!f.IsStatic && !f.IsInitOnly && Copyable(f.FieldType)) f.SetValue(n, Remap(f.GetValue(v), map));
                }
                finally { s_copyDepth--; }
                return n;
            }
            return v;
        }
    }
}
