// Stand-in for the Unity engine (UnityEngine), written here: materials, shaders, renderers, particles, cameras,
// the screen, gizmos and the animator. Everything is stored and readable back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        // One instance per name.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it cannot find; this stub never does, and
            // creates and caches a Shader for any name it is given.
            if (!s_Found.TryGetValue(name, out Shader s)) s_Found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        T Get<T>(string name) { return values.TryGetValue(name, out object v) && v is T t ? t : default(T); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock m_Props = new MaterialPropertyBlock();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            enableInstancing = source.enableInstancing;
            m_Props.CopyFrom(source.m_Props);
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Props.SetColor(name, value); }
        public Color GetColor(string name) { return m_Props.GetColor(name); }
        public void SetFloat(string name, float value) { m_Props.SetFloat(name, value); }
        public float GetFloat(string name) { return m_Props.GetFloat(name); }
        public void SetVector(string name, Vector4 value) { m_Props.SetVector(name, value); }
        public Vector4 GetVector(string name) { return m_Props.GetVector(name); }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return m_Offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        readonly HashSet<int> m_Own = new HashSet<int>();
        readonly Dictionary<int, MaterialPropertyBlock> m_Blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Own.Remove(0); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_Own.Clear(); }
        }

        // The renderer's own copy of its shared material, made on first read; it replaces the shared one.
        public Material material
        {
            get { return Own(0); }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Own.Add(0); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_Own.Clear(); for (int i = 0; i < m_Materials.Length; i++) m_Own.Add(i); }
        }

        Material Own(int i)
        {
            if (i >= m_Materials.Length) return null;
            if (m_Own.Add(i) && m_Materials[i] != null)
                m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            return m_Materials[i];
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            m_Blocks.TryGetValue(materialIndex, out MaterialPropertyBlock b);
            properties.CopyFrom(b);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            MaterialPropertyBlock b = new MaterialPropertyBlock();
            b.CopyFrom(properties);
            m_Blocks[materialIndex] = b;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        // No trail points are kept, so there is nothing to clear.
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public MainModule main { get { return new MainModule(this); } }

        // A view onto the system: its setters write through.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    public class Terrain : Behaviour { }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real window or display size; this stub always gives 1920 by 1080, so
        /// every viewport, screen and ray conversion below uses that fixed aspect.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The enabled camera on the active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c && c.enabled && go.activeInHierarchy) return c;
                }
                return null;
            }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        // Viewport x and y in 0..1 across the view, z the depth in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = p.z * TanHalf;
            return new Vector3(0.5f + 0.5f * p.x / (h * Aspect), 0.5f + 0.5f * p.y / h, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 d = new Vector3((2f * position.x - 1f) * TanHalf * Aspect, (2f * position.y - 1f) * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * d);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// These draw nothing in this stub, unlike Unity, which draws them in the Scene view; only
        /// the color is kept.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    // Records what the code sets (triggers can be read back); there are no states or transitions.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        // Every trigger set, in order.
        public List<string> triggers { get; } = new List<string>();

        public void SetTrigger(string name) { triggers.Add(name); }
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
    }
}
