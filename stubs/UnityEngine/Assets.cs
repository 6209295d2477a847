// Stand-in for the Unity engine's asset objects: TextAsset, Texture/Texture2D (a plain pixel array), Sprite, Material,
// Shader, Mesh, MeshFilter, Font and AnimationClip. Nothing is drawn; they hold the values the scripts set and read.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// No data reaches a GPU: a texture's pixels live in a managed Color array that every getter
    /// and setter reads or writes directly, a material's properties sit in a copy-on-write
    /// dictionary, and shaders come from one shared name table.
    /// </summary>
    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];

        public TextAsset() { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes ?? new byte[0];
        }

        public byte[] bytes { get { return m_Bytes; } }

        // UTF-8 with a byte order mark dropped, as Unity reads text assets.
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            filterMode = FilterMode.Bilinear;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        void Allocate(int w, int h)
        {
            m_Width = Math.Max(w, 0);
            m_Height = Math.Max(h, 0);
            m_Pixels = new Color[m_Width * m_Height];
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge because there is no wrap
        /// mode; Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[Math.Max(blockWidth, 0) * Math.Max(blockHeight, 0)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) return;
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) return;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth && j * blockWidth + i < colors.Length; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Both overloads are empty: Unity uploads the pixels to the GPU here, but in this stub the
        /// pixel array is already what every reader sees.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Takes the size from a PNG header; the pixels themselves are not decoded (they read white).
        public bool LoadImage(byte[] data)
        {
            // Any non-empty data returns true; without a PNG signature the old size is kept and
            // every pixel turns white, whereas Unity returns false for data it cannot load.
            if (data == null || data.Length == 0) return false;
            int w = m_Width, h = m_Height;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            Allocate(w, h);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            // pivot is given relative to the rect and kept in pixels, as Unity reports it
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.border = border;
            if (texture != null) s.name = texture.name;
            return s;
        }

    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        // Every shader name is found: missing shaders are blank placeholders, as the art is.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (known)
            {
                Shader s;
                if (!known.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    known[name] = s;
                }
                return s;
            }
        }

        /// <summary>
        /// Every shader here reports 2000; Unity reports the queue each shader declares.
        /// </summary>
        public int renderQueue { get { return 2000; } }
    }

    // Properties live in a dictionary that is replaced, never changed in place, so a copied material
    // (Instantiate copies fields) does not share later changes with its original.
    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            if (shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            m_RenderQueue = source.m_RenderQueue;
            properties = source.properties;
            name = source.name;
        }

        internal Material() : this(Shader.Find("Standard")) { }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string propertyName, T fallback)
        {
            object v;
            return properties.TryGetValue(propertyName, out v) && v is T ? (T)v : fallback;
        }

        void Set(string propertyName, object value)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>(properties);
            copy[propertyName] = value;
            properties = copy;
        }

        public void SetColor(string propertyName, Color color) { Set(propertyName, color); }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Vector3[] normals { get; set; }
        public int[] triangles { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public Mesh mesh
        {
            // Unity's mesh getter gives this filter its own copy of the shared mesh; here mesh and
            // sharedMesh are one object.
            get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public sealed class Font : Object { }

    public sealed class AnimationClip : Object
    {
        public AnimationClip() { length = 1f; frameRate = 30f; }

        public float length { get; set; }
        public float frameRate { get; set; }
        public WrapMode wrapMode { get; set; }
    }
}
