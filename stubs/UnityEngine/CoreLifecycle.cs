// Stand-in for the Unity engine (UnityEngine), written here: the scene list, messages found by reflection (private
// too, most-derived declaration), the frame loop, coroutines and yield instructions, Time, deferred destroys, the
// serialized-field rules and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_Fixed;
        internal static float s_Delta, s_UDelta;
        internal static bool s_InFixed;
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time here, whereas Unity returns
        /// Time.fixedTime there.
        /// </summary>
        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return (float)s_Unscaled; } }
        public static float unscaledDeltaTime { get { return s_UDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static void Reset() { s_Time = s_Unscaled = s_Fixed = 0; s_Delta = s_UDelta = 0f; fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal object m_Wait;
        internal double m_Until;
        internal int m_Frame;
        internal bool m_Done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }

    public static partial class EngineHost
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal static readonly List<GameObject> s_Assets = new List<GameObject>();
        internal static GameObject s_Owner;
        static readonly List<Coroutine> s_Routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_Doomed = new List<KeyValuePair<Object, double>>();
        const double Eps = 1e-5;

        // ---- frames ----
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.s_UDelta = deltaTime;
            Time.s_Unscaled += deltaTime;
            Time.s_Delta = deltaTime * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            MonoBehaviour[] all = s_Scene.ToArray().Where(Live).SelectMany(g => g.m_Comps.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour mb in all)
                if (mb.m_On && !mb.m_Started && !mb.m_Destroyed) { mb.m_Started = true; Call(mb, "Start"); }
            // Every fixed step that has fallen due runs in this frame with no cap, whereas Unity
            // limits the catch-up through Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && Time.s_Fixed + Time.fixedDeltaTime <= Time.s_Time + Eps)
            {
                Time.s_Fixed += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try { Each(all, "FixedUpdate"); } finally { Time.s_InFixed = false; }
            }
            Each(all, "Update");
            RunRoutines();
            Each(all, "LateUpdate");
            for (int i; (i = s_Doomed.FindIndex(d => d.Value <= Time.s_Time + Eps)) >= 0;)
            {
                Object o = s_Doomed[i].Key;
                s_Doomed.RemoveAt(i);
                DestroyNow(o);
            }
            EndInputFrame();
        }
        static void Each(MonoBehaviour[] all, string message)
        {
            foreach (MonoBehaviour mb in all)
                if (mb.m_On && mb.m_Started && !mb.m_Destroyed) Call(mb, message);
        }

        // ---- activity and messages ----
        internal static bool Live(GameObject go) { return !go.m_Destroyed && !go.m_Asset && go.activeInHierarchy; }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and its enabled flag.
        internal static void Sync(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null || mb.m_Destroyed || (object)mb.m_GameObject == null) return;
            if (!Live(mb.m_GameObject))
            {
                StopRoutines(r => ReferenceEquals(r.m_Owner, mb));
                if (mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed || !Live(mb.m_GameObject)) return;
            }
            if (mb.m_Enabled && !mb.m_On) { mb.m_On = true; Call(mb, "OnEnable"); }
            else if (!mb.m_Enabled && mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
        }
        internal static void SyncTree(GameObject go)
        {
            if (go.m_Destroyed || go.m_Asset) return;
            foreach (Component c in go.m_Comps.ToArray()) Sync(c);
            foreach (Transform t in go.m_Transform.m_Children.ToArray()) SyncTree(t.m_GameObject);
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The most-derived declaration of a method with that name taking no argument, or one argument that fits value.
        static MethodInfo FindMethod(Type t, string name, bool withArg, object value)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) return m;
                    if (withArg && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return null;
        }
        internal static void Call(Object target, string name)
        {
            MethodInfo m;
            if (!s_Methods.TryGetValue((target.GetType(), name), out m)) s_Methods[(target.GetType(), name)] = m = FindMethod(target.GetType(), name, false, null);
            if (m != null) Invoke(target, m, null);
        }
        // Unity logs a script's exception and goes on with the frame.
        static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                IEnumerator e = m.Invoke(target, args) as IEnumerator;
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // whereas Unity refuses this for messages such as Update and LateUpdate.
                if (e != null && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
        internal static void Send(GameObject go, string name, object value)
        {
            if (!Live(go)) return;
            bool received = false;
            foreach (MonoBehaviour mb in go.m_Comps.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo m = FindMethod(mb.GetType(), name, true, value);
                if (m == null || mb.m_Destroyed) continue;
                received = true;
                Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!Live(owner.m_GameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_Routines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopRoutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_Routines.Where(r => which(r)).ToArray()) { c.m_Done = true; s_Routines.Remove(c); }
        }
        static void Step(Coroutine c)
        {
            c.m_Frame = Time.frameCount;
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.m_Done)
            {
                c.m_Done = true;
                s_Routines.Remove(c);
                foreach (Coroutine w in s_Routines.Where(r => ReferenceEquals(r.m_Wait, c)).ToArray()) if (!w.m_Done) Step(w);
                return;
            }
            object y = c.m_Routine.Current;
            if (y is IEnumerator) y = StartRoutine(c.m_Owner, (IEnumerator)y);
            else if (y is WaitForSeconds) c.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
            else if (y is WaitForSecondsRealtime) c.m_Until = Time.s_Unscaled + ((WaitForSecondsRealtime)y).m_Seconds;
            c.m_Wait = y;
        }
        static void RunRoutines()
        {
            foreach (Coroutine c in s_Routines.ToArray())
            {
                if (c.m_Done) continue;
                object w = c.m_Wait;
                bool ready;
                if (c.m_Frame >= Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.s_Time >= c.m_Until - Eps;
                else if (w is WaitForSecondsRealtime) ready = Time.s_Unscaled >= c.m_Until - Eps;
                else if (w is Coroutine) ready = ((Coroutine)w).m_Done;
                else ready = true;
                if (ready) Step(c);
            }
        }

        // ---- destroying ----
        internal static void ScheduleDestroy(Object o, float t)
        {
            if (o == null) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            s_Doomed.Add(new KeyValuePair<Object, double>(o, Time.s_Time + t));
        }
        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            GameObject go = o as GameObject ?? (o is Component ? ((Component)o).m_GameObject : null);
            if ((object)go != null && go.m_Asset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (!(o is GameObject))
            {
                if (o is Component) { DestroyComponent((Component)o); if ((object)go != null) go.m_Comps.RemoveAll(c => ReferenceEquals(c, o)); }
                else o.m_Destroyed = true;
                return;
            }
            GameObject[] tree = go.Tree().ToArray();
            foreach (GameObject g in tree)
                foreach (MonoBehaviour mb in g.m_Comps.OfType<MonoBehaviour>().ToArray())
                    if (mb.m_On && !mb.m_Destroyed) { mb.m_On = false; Call(mb, "OnDisable"); }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Comps.ToArray()) DestroyComponent(c);
                g.m_Destroyed = true;
                s_Scene.Remove(g);
            }
            Transform p = go.m_Transform.m_Parent;
            if ((object)p != null) p.m_Children.Remove(go.m_Transform);
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                if (mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
                StopRoutines(r => ReferenceEquals(r.m_Owner, mb));
                if (mb.m_Awoken) Call(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---- finding ----
        internal static IEnumerable<Object> FindAll(Type type, bool withAssetsAndInactive)
        {
            IEnumerable<GameObject> gos = withAssetsAndInactive ? s_Scene.Concat(s_Assets) : s_Scene.Where(g => g.activeInHierarchy);
            foreach (GameObject g in gos.ToArray())
            {
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.m_Comps.ToArray()) if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        // ---- creating: serialized fields as Unity's loader leaves them ----
        internal static Component NewComponent(Type type, GameObject go)
        {
            Component c;
            s_Owner = go;
            try { c = (Component)Activator.CreateInstance(type, true); } finally { s_Owner = null; }
            c.m_GameObject = go;
            FillSerialized(c, 0);
            return c;
        }
        internal static void SwapTransform(GameObject go, RectTransform rt)
        {
            Transform old = go.m_Transform;
            rt.m_LocalPosition = old.m_LocalPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in rt.m_Children) ch.m_Parent = rt;
            go.m_Comps[0] = go.m_Transform = rt;
            old.m_Destroyed = true;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static bool Core(Type t) { return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform); }
        static bool Marked(Type t) { return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t != typeof(object) && !(t.Namespace ?? "").StartsWith("System"); }
        static bool SerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && SerializableType(t.GetElementType());
            if (IsList(t)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Marked(t) && !t.IsAbstract;
        }
        // Fields Unity serializes: public or [SerializeField], not [NonSerialized], not static/readonly/const, of a serializable type.
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fs;
            if (s_Fields.TryGetValue(type, out fs)) return fs;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !Core(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }
        internal static void FillSerialized(object o, int depth)
        {
            foreach (FieldInfo f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t)) f.SetValue(o, Activator.CreateInstance(t));
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && depth < 7)
                {
                    object n = Activator.CreateInstance(t, true);
                    FillSerialized(n, depth + 1);
                    f.SetValue(o, n);
                }
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool posed, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if ((object)src == null)
            {
                Object copy = original.ShallowCopy();
                CopySerialized(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CopyTree(src, map, null);
            foreach (KeyValuePair<object, object> kv in map.ToArray())
                if (kv.Key is Component && !(kv.Key is Transform)) CopySerialized(kv.Key, kv.Value, map, 0);
            root.name = src.name + "(Clone)";
            Transform rt = root.m_Transform;
            if ((object)parent != null) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
            // Without a pose, the original's world position and rotation are kept even under a
            // parent, which Unity does only when instantiating in world space.
            if (posed) { rt.position = pos; rt.rotation = rot; }
            else { rt.position = src.m_Transform.position; rt.rotation = src.m_Transform.rotation; }
            SyncTree(root);
            return (Object)map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, Transform parent)
        {
            GameObject g = new GameObject(src.name);
            g.tag = src.tag; g.layer = src.layer; g.hideFlags = src.hideFlags; g.m_ActiveSelf = src.m_ActiveSelf;
            Transform s = src.m_Transform;
            if (s is RectTransform)
            {
                RectTransform r = new RectTransform { m_GameObject = g, anchoredPosition = ((RectTransform)s).anchoredPosition, sizeDelta = ((RectTransform)s).sizeDelta };
                SwapTransform(g, r);
            }
            Transform t = g.m_Transform;
            t.m_LocalPosition = s.m_LocalPosition; t.m_LocalRotation = s.m_LocalRotation; t.m_LocalScale = s.m_LocalScale;
            if ((object)parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            map[src] = g;
            map[s] = t;
            foreach (Component c in src.m_Comps.Skip(1))
            {
                Component n;
                s_Owner = g;
                try { n = (Component)Activator.CreateInstance(c.GetType(), true); } finally { s_Owner = null; }
                n.m_GameObject = g;
                if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
                g.m_Comps.Add(n);
                map[c] = n;
            }
            foreach (Transform ch in s.m_Children.ToArray()) CopyTree(ch.m_GameObject, map, t);
            return g;
        }
        static void CopySerialized(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object m;
            if (v is Object) return map.TryGetValue(v, out m) ? m : v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array)
            {
                Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(t))
            {
                IList l = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) l.Add(CopyValue(x, map, depth));
                return l;
            }
            if (depth > 7) return v;
            object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
            CopySerialized(v, copy, map, depth + 1);
            return copy;
        }
    }
}
