// Stand-in for the Unity engine (UnityEngine), written here: the host's part (EngineHost: reset, frames, prefabs,
// resources, scenes, input), Resources, SceneManager, Application, Debug, Input, KeyCode, Cursor and the attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static readonly List<string> OpenedUrls = new List<string>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        internal static readonly List<string> s_BuildScenes = new List<string>();
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static Scene? s_ActiveScene;

        static partial void ResetRest();

        public static void Reset()
        {
            foreach (GameObject g in s_Scene.Concat(s_Assets))
            {
                foreach (Component c in g.m_Comps) c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
            s_Scene.Clear(); s_Assets.Clear(); s_Routines.Clear(); s_Doomed.Clear();
            s_Resources.Clear(); s_BuildScenes.Clear(); s_Builders.Clear(); s_ActiveScene = null;
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear();
            Input.s_MousePosition = Vector3.zero;
            Time.Reset();
            OpenedUrls.Clear();
            Random.ResetRandom();
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            platform = RuntimePlatform.WindowsPlayer;
            Application.ClearLogHandlers();
            ResetRest();
        }

        public static void RunFrames(int count, float deltaTime = 0.02f) { for (int i = 0; i < count; i++) RunFrame(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 0.02f) { RunFrames((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime); }

        // Takes go and its children out of the scene (enabled scripts get OnDisable as they leave): an asset that
        // gets no messages and is not found.
        public static GameObject MakePrefab(GameObject go)
        {
            Transform p = go.m_Transform.m_Parent;
            if ((object)p != null) { p.m_Children.Remove(go.m_Transform); go.m_Transform.m_Parent = null; }
            foreach (GameObject g in go.Tree())
            {
                s_Scene.Remove(g);
                s_Assets.Add(g);
                g.m_Asset = true;
                StopRoutines(r => ReferenceEquals(r.m_Owner.m_GameObject, g));
                foreach (MonoBehaviour mb in g.m_Comps.OfType<MonoBehaviour>().Where(m => m.m_On)) { mb.m_On = false; Call(mb, "OnDisable"); }
            }
            return go;
        }
        public static void RegisterResource(string path, Object asset) { s_Resources[path] = asset; }
        public static void SetBuildScenes(params string[] names) { s_BuildScenes.Clear(); s_BuildScenes.AddRange(names); }
        public static void RegisterScene(string name, Action build) { s_Builders[name] = build; }

        /// <summary>
        /// The load finishes inside this call, with the old root objects destroyed and the builder
        /// run at once, whereas Unity completes SceneManager.LoadScene in the next frame.
        /// </summary>
        internal static void LoadScene(string name, int index)
        {
            if (name == null) name = index >= 0 && index < s_BuildScenes.Count ? s_BuildScenes[index] : null;
            else index = s_BuildScenes.IndexOf(name);
            // A name that has a registered builder loads with buildIndex -1 even when it is
            // missing from the build list, which Unity refuses with this same error.
            if (name == null || index < 0 && !s_Builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject g in s_Scene.ToArray())
                if ((object)g.m_Transform.m_Parent == null) DestroyNow(g);
            s_ActiveScene = new Scene(name, index);
            Action build;
            if (s_Builders.TryGetValue(name, out build)) build();
        }

        // Input: held keys/buttons/mouse buttons by name; Down/Up are seen during the next frame, then cleared.
        internal static readonly HashSet<string> s_Held = new HashSet<string>(), s_Down = new HashSet<string>(), s_Up = new HashSet<string>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static void Hold(string k) { if (s_Held.Add(k)) s_Down.Add(k); }
        static void Release(string k) { if (s_Held.Remove(k)) s_Up.Add(k); }
        static void EndInputFrame() { s_Down.Clear(); s_Up.Clear(); }
        public static void HoldKey(KeyCode key) { Hold("k" + key); }
        public static void ReleaseKey(KeyCode key) { Release("k" + key); }
        public static void HoldButton(string name) { Hold("b" + name); }
        public static void ReleaseButton(string name) { Release("b" + name); }
        public static void HoldMouseButton(int button) { Hold("m" + button); }
        public static void ReleaseMouseButton(int button) { Release("m" + button); }
        public static void SetAxis(string name, float value) { s_Axes[name] = value; }
        public static void SetMousePosition(Vector3 position) { Input.s_MousePosition = position; }
    }

    public static class Input
    {
        internal static Vector3 s_MousePosition;
        public static bool GetKey(KeyCode key) { return EngineHost.s_Held.Contains("k" + key); }
        public static bool GetKeyDown(KeyCode key) { return EngineHost.s_Down.Contains("k" + key); }
        public static bool GetKeyUp(KeyCode key) { return EngineHost.s_Up.Contains("k" + key); }
        public static bool GetButton(string name) { return EngineHost.s_Held.Contains("b" + name); }
        public static bool GetButtonDown(string name) { return EngineHost.s_Down.Contains("b" + name); }
        public static bool GetButtonUp(string name) { return EngineHost.s_Up.Contains("b" + name); }
        public static bool GetMouseButtonDown(int button) { return EngineHost.s_Down.Contains("m" + button); }
        /// <summary>
        /// An axis that was never set gives 0 here, whereas Unity throws for an axis that is not
        /// defined in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return EngineHost.s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// This is the same value as GetAxis here, while Unity smooths GetAxis and leaves
        /// GetAxisRaw unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool anyKeyDown { get { return EngineHost.s_Down.Count > 0; } }
        public static Vector3 mousePosition { get { return s_MousePosition; } }
    }

    public enum KeyCode
    {
        None, Tab, Return, Escape,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5,
        C, E, F, H, I, J, K, L, M, Q, R, U,
        LeftShift, LeftAlt
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Resources
    {
        public static Object Load(string path) { Object o; return EngineHost.s_Resources.TryGetValue(path, out o) && o != null ? o : null; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            if (o is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) return ((GameObject)o).GetComponent(systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        // Everything loaded, prefab assets and inactive objects included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineHost.FindAll(typeof(T), true).Cast<T>().ToArray(); }
    }

    public enum RuntimePlatform { WindowsPlayer, WebGLPlayer }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void ClearLogHandlers() { logMessageReceived = null; }
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null) return;
            try { handlers(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
        }
        public static RuntimePlatform platform { get { return EngineHost.platform; } }
        /// <summary>
        /// The URL is only recorded in OpenedUrls and logged, where Unity would open it.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text, string stackTrace)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.RaiseLog(text, stackTrace, type);
        }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), ""); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace, exception.StackTrace ?? ""); }
        /// <summary>
        /// Draws nothing here, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DebugBreak() { }
    }

    // Inspector attributes: markers only.
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class MinAttribute : PropertyAttribute { public readonly float min; public MinAttribute(float min) { this.min = min; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }
    public static class SceneManager
    {
        // Before any load, the first scene of the build list is the one playing (as in a player), else none.
        public static Scene GetActiveScene()
        {
            return EngineHost.s_ActiveScene ?? (EngineHost.s_BuildScenes.Count > 0 ? new Scene(EngineHost.s_BuildScenes[0], 0) : new Scene("", -1));
        }
        public static void LoadScene(string sceneName) { EngineHost.LoadScene(sceneName, -1); }
        public static void LoadScene(int sceneBuildIndex) { EngineHost.LoadScene(null, sceneBuildIndex); }
    }
}
