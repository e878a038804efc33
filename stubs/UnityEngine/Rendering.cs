// Stand-in for Unity's rendering types: nothing is drawn; they keep the state the game reads back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// This stub returns a new shader for any name; Unity returns null when no shader of that
        /// name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal Texture2D() : this(1, 1) { }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// This stub drops the depth argument; Unity keeps it as the texture's depth-buffer bit
        /// count.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; } = new Texture2D(1, 1);

        public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        internal Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string key, T defaultValue) { object v; return properties.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }

        /// <summary>
        /// This stub only reports properties that have been set on the material; Unity checks
        /// whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string key) { return properties.ContainsKey(key); }
        public void SetColor(string key, Color value) { properties[key] = value; }
        public Color GetColor(string key) { return Get(key, Color.white); }
        public void SetFloat(string key, float value) { properties[key] = value; }
        public float GetFloat(string key) { return Get(key, 0f); }
        public void SetInt(string key, int value) { properties[key] = (float)value; }
        public void SetTexture(string key, Texture value) { properties[key] = value; }
        public Texture GetTexture(string key) { return Get<Texture>(key, null); }
        public void SetTextureOffset(string key, Vector2 value) { properties[key + "_ST_offset"] = value; }
        public Vector2 GetTextureOffset(string key) { return Get(key + "_ST_offset", Vector2.zero); }
        public void SetTextureScale(string key, Vector2 value) { properties[key + "_ST_scale"] = value; }
        public Vector2 GetTextureScale(string key) { return Get(key + "_ST_scale", Vector2.one); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties.Clear();
            foreach (KeyValuePair<string, object> p in mat.properties) properties[p.Key] = p.Value;
        }
    }

    public class Renderer : Component
    {
        Material[] sharedMaterialsValue = { new Material { name = "Default-Material" } };
        bool instanced;

        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
        public bool useLightProbes { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        /// <summary>
        /// This stub gives a unit box at the object's position; Unity gives the world bounds of the
        /// rendered mesh.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }

        public Material[] sharedMaterials
        {
            get { return (Material[])sharedMaterialsValue.Clone(); }
            set { sharedMaterialsValue = (Material[])value.Clone(); instanced = false; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterialsValue.FirstOrDefault(); }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterialsValue = sharedMaterialsValue.Select(m => m == null ? null : new Material(m)).ToArray();
                    instanced = true;
                }
                return (Material[])sharedMaterialsValue.Clone();
            }
            set { sharedMaterialsValue = (Material[])value.Clone(); instanced = true; }
        }

        public Material material
        {
            get { return materials.FirstOrDefault(); }
            set { materials = new[] { value }; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; }

        /// <summary>
        /// This stub does nothing here; Unity removes every point of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 2f;
    }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// This stub always returns an empty array; Unity returns the levels set up on the group.
        /// </summary>
        public LOD[] GetLODs() { return new LOD[0]; }
    }

    public class Light : Behaviour { }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// aspect, pixelWidth and pixelHeight use the full screen in this stub and ignore rect and
        /// targetTexture; Unity sizes them from the camera's viewport rect, or from the target
        /// texture when one is set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            float w = h * aspect;
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * w), 0.5f + local.y / (2f * h), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            float w = h * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z); }

        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }

        /// <summary>
        /// Render draws nothing in this stub; Unity renders the camera's view right away.
        /// </summary>
        public void Render() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
}
