// Stand-in for the Unity engine (UnityEngine), written here: Object (with Unity's "destroyed equals null"), GameObject,
// Component, Behaviour, MonoBehaviour, ScriptableObject. The scene, messages, frames and copies live in CoreLifecycle.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public string name
        {
            get { Component c = this as Component; return (object)c != null && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set { Component c = this as Component; if ((object)c != null && (object)c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        internal Object ShallowCopy() { Object o = (Object)MemberwiseClone(); o.m_Id = ++s_NextId; return o; }

        internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other == null ? m_Destroyed : ReferenceEquals(this, other); }
        public override int GetHashCode() { return m_Id; }

        public static void Destroy(Object obj) { EngineHost.ScheduleDestroy(obj, 0f); }

        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original, null, false, default(Vector3), default(Quaternion)); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)EngineHost.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)EngineHost.Clone(original, parent, true, position, rotation); }

        // Active objects of the scene only (no prefab assets, nothing inactive), in creation order.
        public static T FindObjectOfType<T>() where T : Object { return EngineHost.FindAll(typeof(T), false).Cast<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return EngineHost.FindAll(typeof(T), false).Cast<T>().ToArray(); }
    }

    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Comps = new List<Component>();
        internal bool m_ActiveSelf = true, m_Asset;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Comps.Add(m_Transform);
            EngineHost.s_Scene.Add(this);
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); } }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineHost.SyncTree(this);
        }

        // This object and every one below it, depth first, parents before children.
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform c in m_Transform.m_Children.ToArray())
                foreach (GameObject g in c.m_GameObject.Tree()) yield return g;
        }
        IEnumerable<GameObject> Up() { for (Transform t = m_Transform; (object)t != null; t = t.m_Parent) yield return t.m_GameObject; }
        static IEnumerable<T> Of<T>(IEnumerable<GameObject> gos, bool includeInactive)
        {
            return gos.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.m_Comps.OfType<T>());
        }

        public T GetComponent<T>() { return m_Comps.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return m_Comps.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return m_Comps.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return Of<T>(Tree(), false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Of<T>(Tree(), includeInactive).ToArray(); }
        public T GetComponentInParent<T>() { return Of<T>(Up(), false).FirstOrDefault(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (type.IsInstanceOfType(m_Transform)) return m_Transform;
            Component c = EngineHost.NewComponent(type, this);
            if (c is RectTransform) { EngineHost.SwapTransform(this, (RectTransform)c); return c; }
            m_Comps.Add(c);
            EngineHost.Sync(c);
            return c;
        }

        /// <summary>
        /// Only a whole-name match is tried here, while Unity also accepts a hierarchy path of
        /// names split by slashes.
        /// </summary>
        public static GameObject Find(string name) { return EngineHost.s_Scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
        /// <summary>
        /// A tag that is not defined gives null here and an empty array on the next line, unlike
        /// Unity, which throws a UnityException for both.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return EngineHost.s_Scene.FirstOrDefault(g => g.m_Tag == tag && g.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineHost.s_Scene.Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray(); }

        public void SendMessage(string methodName, object value = null) { EngineHost.Send(this, methodName, value); }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public Component() { m_GameObject = EngineHost.s_Owner; }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; EngineHost.Sync(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_On, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartRoutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { EngineHost.StopRoutines(c => ReferenceEquals(c.m_Routine, routine)); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.FillSerialized(so, 0);
            EngineHost.Call(so, "Awake");
            EngineHost.Call(so, "OnEnable");
            return so;
        }
    }

    /// <summary>
    /// Only three of Unity's HideFlags values are defined, and their numbers match Unity's.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, NotEditable = 8 }
}
