// Stand-in for the Unity engine: renderers, mesh filter, line renderer, text mesh, font, material, shader and
// Graphics.Blit. Nothing is drawn; materials keep their properties and Blit copies pixel buffers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>
        /// The first read gives this renderer its own copy of the shared material (named
        /// "... (Instance)"); later reads return that copy.
        /// </summary>
        public Material material
        {
            get
            {
                Material m = Instantiated(m_Materials.Length == 0 ? null : m_Materials[0]);
                SetFirst(m);
                return m;
            }
            set { SetFirst(value); }
        }

        private void SetFirst(Material value)
        {
            // Arrays are replaced, never changed in place, so a copied renderer keeps its own.
            Material[] list = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
            list[0] = value;
            m_Materials = list;
        }

        public Material[] materials
        {
            get
            {
                Material[] list = new Material[m_Materials.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = Instantiated(m_Materials[i]);
                }
                m_Materials = list;
                return (Material[])list.Clone();
            }
            set { sharedMaterials = value; }
        }

        private Material Instantiated(Material m)
        {
            if (m == null)
            {
                m = new Material(Shader.Find("Diffuse"));
                m.name = "Default-Diffuse";
            }
            if (m.m_Owner == this)
            {
                return m;
            }
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.m_Owner = this;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        /// <summary>
        /// This stub has no setter, unlike Unity's MeshFilter.sharedMesh, which can be assigned;
        /// here a mesh can only be given through the mesh property.
        /// </summary>
        public Mesh sharedMesh { get { return m_Mesh; } }

        /// <summary>The filter's mesh; an empty one is made on the first read when none was set.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        /// <summary>
        /// Read-only in this stub, while Unity's LineRenderer.positionCount can also be set, so
        /// here only SetVertexCount changes the number of points.
        /// </summary>
        public int positionCount { get { return m_Positions.Length; } }

        /// <summary>Nothing is drawn and nothing reads the widths back, so they are not kept.</summary>
        public void SetWidth(float start, float end)
        {
        }

        /// <summary>Keeps the existing points that still fit; new ones start at the origin.</summary>
        public void SetVertexCount(int count)
        {
            if (count < 0)
            {
                count = 0;
            }
            Vector3[] list = new Vector3[count];
            Array.Copy(m_Positions, list, Math.Min(count, m_Positions.Length));
            m_Positions = list;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            Vector3[] list = (Vector3[])m_Positions.Clone();
            list[index] = position;
            m_Positions = list;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }
    }

    /// <summary>
    /// Of Unity's nine anchors only MiddleCenter is defined here, with the same value 4.
    /// </summary>
    public enum TextAnchor
    {
        MiddleCenter = 4
    }

    /// <summary>
    /// Only Center is defined here, with the same value 1 as Unity's TextAlignment.Center.
    /// </summary>
    public enum TextAlignment
    {
        Center = 1
    }

    /// <summary>Needs a MeshRenderer beside it, as in the engine.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public sealed class Font : Object
    {
        private Material m_Material;

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The font's own material (its glyph atlas); made on first use.</summary>
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("GUI/Text Shader"));
                    m_Material.name = "Font Material";
                    m_Material.mainTexture = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = "Font Texture" };
                }
                return m_Material;
            }
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>Every name gives a shader (the same one each time); nothing is compiled.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null when no shader has that name; here only a null or empty name
            // gives null, and any other name makes and caches a new Shader.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s))
                {
                    s = new Shader(name);
                    s_Shaders.Add(name, s);
                }
                return s;
            }
        }

        /// <summary>
        /// The body is empty here, whereas Unity's WarmupAllShaders loads all shaders ahead of use
        /// to avoid stalls later.
        /// </summary>
        public static void WarmupAllShaders()
        {
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        internal Renderer m_Owner;

        public Material(Shader shader)
        {
            name = "";
            this.shader = shader;
        }

        internal Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>No shader source exists here, so a property counts as present once it was set.</summary>
        public bool HasProperty(string propertyName)
        {
            return m_Floats.ContainsKey(propertyName) || m_Colors.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            m_Floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float v;
            return m_Floats.TryGetValue(propertyName, out v) ? v : 0f;
        }

        public void SetColor(string propertyName, Color value)
        {
            m_Colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Color c;
            return m_Colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string propertyName, Texture value)
        {
            m_Textures[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return m_Textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            m_Offsets[propertyName] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return m_Offsets.TryGetValue(propertyName, out v) ? v : new Vector2(0f, 0f);
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            m_Scales[propertyName] = scale;
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 v;
            return m_Scales.TryGetValue(propertyName, out v) ? v : new Vector2(1f, 1f);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies the source pixels into the destination (scaled to its size) when the source holds
        /// pixels. Shaders do not run, so a material and pass leave the copy as it is. A null
        /// destination is the screen, which keeps nothing.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null, -1);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest, mat, -1);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mat != null && source != null)
            {
                mat.SetTexture("_MainTex", source);
            }
            if (source == null || dest == null)
            {
                return;
            }
            Color[] src = source.PixelBuffer(false);
            if (src == null)
            {
                return;
            }
            Color[] dst = dest.PixelBuffer(true);
            Rendering.PixelOps.CopyScaled(src, source.width, source.height, dst, dest.width, dest.height);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Pixel helpers for the stand-in's Blit, ReadPixels and Camera.Render.</summary>
    internal static class PixelOps
    {
        /// <summary>Nearest-neighbour copy of a w×h buffer into a dw×dh one (rows bottom first).</summary>
        public static void CopyScaled(Color[] src, int w, int h, Color[] dst, int dw, int dh)
        {
            if (w <= 0 || h <= 0 || dw <= 0 || dh <= 0)
            {
                return;
            }
            for (int y = 0; y < dh; y++)
            {
                int sy = (int)((long)y * h / dh);
                for (int x = 0; x < dw; x++)
                {
                    int sx = (int)((long)x * w / dw);
                    dst[y * dw + x] = src[sy * w + sx];
                }
            }
        }

        public static void Fill(Color[] dst, Color c)
        {
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = c;
            }
        }
    }
}
