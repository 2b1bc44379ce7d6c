// Stand-in for the Unity engine: textures, sprites, materials, meshes and renderers (data only, nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        // Row-major pixels, starting from the bottom row.
        internal Color32[] m_Pixels = Array.Empty<Color32>();
        internal int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal void Resize(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); m_Pixels = new Color32[m_Width * m_Height]; }
        internal bool InRange(int x, int y) => x >= 0 && y >= 0 && x < m_Width && y < m_Height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always held as Color32, with
        /// no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        public bool isReadable { get; internal set; } = true;
        Color32[] Readable() => isReadable ? m_Pixels : throw new UnityException("Texture is not readable");

        public Color32[] GetPixels32() => (Color32[])Readable().Clone();
        public void SetPixels32(Color32[] colors)
        {
            var p = Readable();
            if (colors is null || colors.Length < p.Length) throw new UnityException("Array size must be at least width*height");
            Array.Copy(colors, p, p.Length);
        }
        public Color GetPixel(int x, int y)
        {
            var p = Readable();
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            // Unity wraps or clamps out-of-range coordinates according to wrapMode, but this stub
            // always clamps, even under the default Repeat.
            return p[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        }
        public void SetPixel(int x, int y, Color color) { var p = Readable(); if (InRange(x, y)) p[y * m_Width + x] = color; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            // When no render texture is active, Unity reads from the screen, but this stub logs an
            // error and leaves the texture unchanged.
            if (!src) { Debug.LogError("ReadPixels: no active RenderTexture"); return; }
            var p = Readable();
            int sx0 = (int)source.x, sy0 = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                    if (src.InRange(sx0 + i, sy0 + j) && InRange(destX + i, destY + j))
                        p[(destY + j) * m_Width + destX + i] = src.m_Pixels[(sy0 + j) * src.m_Width + sx0 + i];
        }

        /// <summary>
        /// Nothing is uploaded here, so pixel writes are visible at once, including to
        /// Graphics.Blit. In Unity, the GPU copy changes only on Apply.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) => Resize(width, height);
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Unity reuses pooled textures, but this always makes a new one and ignores the format and
        /// readWrite arguments.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
            new(width, height, depthBuffer);
        /// <summary>
        /// Unity returns the texture to its pool for reuse, but here it is destroyed at once.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static class Graphics
    {
        // Copies pixels (a GPU copy, so unreadable textures work too); nearest-neighbour when sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity's Blit leaves dest as the active render texture, but this one never changes
            // RenderTexture.active. It also ignores the source's filterMode.
            if (!source || !dest || source.m_Width == 0 || source.m_Height == 0) return;
            for (int y = 0; y < dest.m_Height; y++)
                for (int x = 0; x < dest.m_Width; x++)
                    dest.m_Pixels[y * dest.m_Width + x] =
                        source.m_Pixels[y * source.m_Height / dest.m_Height * source.m_Width + x * source.m_Width / dest.m_Width];
        }
    }

    public static class ImageConversion
    {
        static readonly byte[] s_Png = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // Reads only the PNG header: the texture takes the image's size, with clear pixels.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (!tex || data is null || data.Length < 24) return false;
            // Only the PNG signature is accepted, so JPG data, which Unity's LoadImage also
            // decodes, gives false here.
            for (int i = 0; i < 8; i++) if (data[i] != s_Png[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = BigEndian(data, 16), h = BigEndian(data, 20);
            if (w <= 0 || h <= 0) return false;
            tex.Resize(w, h);
            tex.isReadable = !markNonReadable;
            return true;
        }
        static int BigEndian(byte[] d, int o) => d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3];
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given normalised; the property reports it in pixels, like the engine.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new()
        {
            texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
        };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new();
        Shader() { }
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any nonempty name yields a shader here, whereas Unity's Shader.Find gives null for a
            // shader it cannot find.
            if (!s_Found.TryGetValue(name, out var shader) || !shader) s_Found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, int> m_Ints = new();
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            color = source.color;
            m_Ints = new Dictionary<string, int>(source.m_Ints);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get; set; } = Color.white;
        public void SetInt(string name, int value) => m_Ints[name] = value;
        public int GetInt(string name) => m_Ints.TryGetValue(name, out var v) ? v : 0;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] Mesh m_Instance;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        // Like the engine: first access gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Instance is not null && ReferenceEquals(m_Instance, m_Mesh)) return m_Instance;
                m_Instance = m_Mesh ? new Mesh { name = m_Mesh.name + " Instance", bounds = m_Mesh.bounds } : new Mesh();
                return m_Mesh = m_Instance;
            }
            set => m_Mesh = m_Instance = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        [NonSerialized] Material m_Instance;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
        // Like the engine: first access gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Material) return null;
                if (!ReferenceEquals(m_Instance, m_Material))
                {
                    m_Instance = new Material(m_Material);
                    m_Instance.name = m_Material.name + " (Instance)";
                    m_Material = m_Instance;
                }
                return m_Instance;
            }
            set => m_Material = m_Instance = value;
        }
        public ShadowCastingMode shadowCastingMode { get => m_ShadowCastingMode; set => m_ShadowCastingMode = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_Positions = new();
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] bool m_UseWorldSpace = true;

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                value = Math.Max(0, value);
                if (value < m_Positions.Count) m_Positions.RemoveRange(value, m_Positions.Count - value);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Count) m_Positions[index] = position;
            else Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds");
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5,
        OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10,
    }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
