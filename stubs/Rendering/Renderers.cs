// Stand-in for the Unity engine (not the engine): renderers, sprites, textures, materials and shaders (values held, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        static readonly List<string> sortingLayers = new List<string> { "Default" };
        bool m_Enabled = true;
        Material m_Material;
        [NonSerialized] bool m_OwnsMaterial;
        int m_SortingOrder;
        string m_SortingLayer = "Default";

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayer; set => m_SortingLayer = value ?? "Default"; }
        public int sortingLayerID
        {
            // Here the ID is the layer's index in one shared list, and reading it for an unknown
            // name adds that name to the list; in Unity it is the layer's unique ID, not its
            // position.
            get { int i = sortingLayers.IndexOf(m_SortingLayer); if (i < 0) { sortingLayers.Add(m_SortingLayer); i = sortingLayers.Count - 1; } return i; }
            set => m_SortingLayer = value >= 0 && value < sortingLayers.Count ? sortingLayers[value] : "Default";
        }

        public Material sharedMaterial { get => m_Material ??= DefaultMaterial(); set { m_Material = value; m_OwnsMaterial = false; } }

        // Reading .material gives this renderer its own copy of the shared material the first time.
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (!m_OwnsMaterial && shared != null) { m_Material = new Material(shared) { name = shared.name + " (Instance)" }; m_OwnsMaterial = true; }
                return m_Material;
            }
            set { m_Material = value; m_OwnsMaterial = true; }
        }

        internal virtual Material DefaultMaterial() => null;
        public Bounds bounds => GetBounds();
        internal virtual Bounds GetBounds() => new Bounds(transform.position, Vector3.zero);
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        internal override Material DefaultMaterial() => new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

        internal override Bounds GetBounds()
        {
            if (sprite == null) return base.GetBounds();
            Bounds local = sprite.bounds;
            Vector3 c = local.center, e = local.extents;
            if (flipX) c.x = -c.x;
            Vector3 lo = transform.TransformPoint(c - e), hi = lo;
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z));
                lo = Vector3.Min(lo, corner); hi = Vector3.Max(hi, corner);
            }
            Bounds b = default;
            b.SetMinMax(lo, hi);
            return b;
        }
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public partial class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };

        public Texture2D texture => m_Texture;
        public Rect textureRect => m_Rect;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f), size);
            }
        }
    }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; m_Pixels = new Color[width * height]; }

        public void SetPixel(int x, int y, Color color) => m_Pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge here, while Unity clamps
        /// or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Does nothing in this stub; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>
        /// Always returns a new shader carrying the name, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(PropertyToID(name), out var v) ? (Vector4)v : Vector4.zero;
    }

    public partial class Material : Object
    {
        static readonly int ColorID = Shader.PropertyToID("_Color");
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
        }

        public Color color { get => GetColor(ColorID); set => SetColor(ColorID, value); }

        public void SetFloat(string name, float value) => m_Props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Props[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Props.TryGetValue(nameID, out var v) ? (float)v : 0f;
        public void SetColor(string name, Color value) => m_Props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => m_Props[nameID] = value;
        public Color GetColor(int nameID) => m_Props.TryGetValue(nameID, out var v) ? (Color)v : Color.white;
        public void SetVector(string name, Vector4 value) => m_Props[Shader.PropertyToID(name)] = value;
    }

    public partial class MaterialPropertyBlock { }
}
