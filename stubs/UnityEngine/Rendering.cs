// Stand-in for Unity's cameras and renderers: Camera (orthographic, mapping screen pixels to world
// points), Renderer, MeshRenderer, SpriteRenderer, Material, Shader, Mesh, MeshFilter, TextMesh and
// Font. Plain values, nothing is drawn. The values Unity keeps in a scene are fields, so
// Instantiate copies them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float? fixedAspect;

        public float orthographicSize = 5f;
        public bool orthographic = true;
        public float nearClipPlane = 0.3f;

        // Width over height of the screen, unless set.
        public float aspect
        {
            get { return fixedAspect ?? (float)Screen.width / Screen.height; }
            set { fixedAspect = value; }
        }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        // A screen point (pixels, z = distance from the camera) to the world point it shows.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            var local = new Vector3((viewport.x - 0.5f) * 2f * orthographicSize * aspect, (viewport.y - 0.5f) * 2f * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float vx = local.x / (2f * orthographicSize * aspect) + 0.5f;
            float vy = local.y / (2f * orthographicSize) + 0.5f;
            return new Vector3(vx * Screen.width, vy * Screen.height, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // A ray from the near plane at the screen point, along the camera's view.
        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = nearClipPlane;
            return new Ray(ScreenToWorldPoint(position), transform.forward);
        }
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public bool enabled = true;

        [SerializeField] private Material m_SharedMaterial;

        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; ownMaterial = null; } }

        // This renderer's own copy of its material, made on first use, as Unity does.
        public Material material
        {
            get
            {
                if (ownMaterial == null)
                {
                    ownMaterial = m_SharedMaterial == null ? new Material((Shader)null) : new Material(m_SharedMaterial);
                    m_SharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set { sharedMaterial = value; ownMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer {}

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Shader : Object
    {
        // Any shader name is found.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            foreach (var t in source.textures) textures[t.Key] = t.Value;
            foreach (var f in source.floats) floats[f.Key] = f.Value;
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }

        public void SetFloat(string name, float value) { floats[name] = value; }

        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
    }

    public class Font : Object {}

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1f;
        public int fontSize;
        public Font font;
    }
}
