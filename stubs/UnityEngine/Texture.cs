// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture and Sprite. Pixels live in a Color[] buffer
// (rows bottom first); LoadImage reads the PNG size (pixels are decoded when asked for) and EncodeToPNG
// writes a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Bilinear = 1
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        /// <summary>The pixel buffer, width*height long; null when the texture holds no pixels and create is false.</summary>
        internal virtual Color[] PixelBuffer(bool create)
        {
            return null;
        }
    }

    public class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private Color[] m_Pixels;
        private byte[] m_PngBytes;

        public Texture2D(int width, int height)
        {
            name = "";
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
        }

        /// <summary>Pixels are kept as colours whatever the format.</summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = m_Pixels == null ? null : (Color[])m_Pixels.Clone();
            return copy;
        }

        internal override Color[] PixelBuffer(bool create)
        {
            if (m_Pixels == null)
            {
                if (m_PngBytes != null)
                {
                    m_Pixels = PngCodec.Decode(m_PngBytes, m_Width, m_Height);
                    m_PngBytes = null;
                }
                else
                {
                    m_Pixels = new Color[m_Width * m_Height];
                }
            }
            return m_Pixels;
        }

        /// <summary>
        /// Takes the size of a PNG image (IHDR); its pixels are decoded when first needed. Other
        /// data leaves the texture as it was and returns false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            // Unity's LoadImage also accepts JPG data, but here only bytes with a PNG signature
            // and an IHDR chunk pass; anything else returns false.
            if (!PngCodec.ReadSize(data, out w, out h))
            {
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Pixels = null;
            m_PngBytes = (byte[])data.Clone();
            return true;
        }

        public Color[] GetPixels()
        {
            return (Color[])PixelBuffer(true).Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Width * m_Height)
            {
                Debug.LogError("SetPixels: array size mismatch");
                return;
            }
            m_PngBytes = null;
            m_Pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// The body is empty here, whereas Unity's Apply uploads changed pixels to the GPU; in this
        /// stub every reader takes pixels straight from the buffer, so SetPixels takes effect
        /// without it.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Reads a rectangle of the screen into this texture at (destX, destY). The screen keeps
        /// nothing drawn: opaque black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Unity reads from RenderTexture.active when one is set and from the screen only
            // otherwise; this stub always reads the screen, so the copied area becomes opaque
            // black even after drawing into a render texture.
            Color[] dst = PixelBuffer(true);
            int x0 = (int)source.x;
            int y0 = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sx = x0 + x;
                    int sy = y0 + y;
                    int dx = destX + x;
                    int dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= Screen.width || sy >= Screen.height || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
                    {
                        continue;
                    }
                    dst[dy * m_Width + dx] = new Color(0f, 0f, 0f, 1f);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            return PngCodec.Encode(PixelBuffer(true), m_Width, m_Height);
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        private int m_Width;
        private int m_Height;
        private int m_Depth;
        private Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        private RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            name = "";
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            this.format = format;
        }

        internal override Object CloneAsset()
        {
            RenderTexture copy = (RenderTexture)base.CloneAsset();
            copy.m_Pixels = m_Pixels == null ? null : (Color[])m_Pixels.Clone();
            return copy;
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }
        public int depth { get { return m_Depth; } }
        public RenderTextureFormat format { get; }

        /// <summary>Only allocated once something is drawn into it (Blit from pixels, Camera.Render).</summary>
        internal override Color[] PixelBuffer(bool create)
        {
            if (m_Pixels == null && create)
            {
                m_Pixels = new Color[Math.Max(0, m_Width) * Math.Max(0, m_Height)];
            }
            return m_Pixels;
        }

        /// <summary>Reuses a released texture of the same size, depth and format, else makes one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (s_Pool)
            {
                for (int i = 0; i < s_Pool.Count; i++)
                {
                    RenderTexture rt = s_Pool[i];
                    if (rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.format == format)
                    {
                        s_Pool.RemoveAt(i);
                        if (rt != null)
                        {
                            return rt;
                        }
                        i--;
                    }
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if ((object)temp == null)
            {
                return;
            }
            lock (s_Pool)
            {
                if (!s_Pool.Contains(temp))
                {
                    // Released textures stay in the pool until GetTemporary takes them again,
                    // whereas Unity frees temporary render textures that go unused for a few
                    // frames.
                    s_Pool.Add(temp);
                }
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
            name = "";
        }

        /// <summary>Nothing reads a sprite's parts back, so it keeps none.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if ((object)texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            return new Sprite();
        }
    }

    /// <summary>PNG size reading, decoding (8-bit RGB/RGBA, non-interlaced) and RGBA8 encoding.</summary>
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_CrcTable;

        public static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (d[i] != Signature[i])
                {
                    return false;
                }
            }
            if (d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R')
            {
                return false;
            }
            w = ReadInt(d, 16);
            h = ReadInt(d, 20);
            return w > 0 && h > 0;
        }

        private static int ReadInt(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }

        /// <summary>
        /// Decodes an 8-bit RGB or RGBA non-interlaced PNG (the content's images and what
        /// EncodeToPNG writes) to a w×h buffer, bottom row first. Other data gives a clear buffer.
        /// </summary>
        public static Color[] Decode(byte[] d, int w, int h)
        {
            Color[] result = new Color[w * h];
            try
            {
                int bitDepth = d[24];
                int colorType = d[25];
                int interlace = d[28];
                if (bitDepth != 8 || (colorType != 2 && colorType != 6) || interlace != 0)
                {
                    Debug.LogWarning("PNG: only 8-bit RGB/RGBA non-interlaced images are decoded by the stand-in");
                    return result;
                }
                MemoryStream idat = new MemoryStream();
                int pos = 8;
                while (pos + 8 <= d.Length)
                {
                    int len = ReadInt(d, pos);
                    string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                    if (type == "IDAT")
                    {
                        idat.Write(d, pos + 8, len);
                    }
                    else if (type == "IEND")
                    {
                        break;
                    }
                    pos += 12 + len;
                }

                int bpp = colorType == 6 ? 4 : 3;
                int stride = w * bpp;
                byte[] raw;
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                using (MemoryStream outStream = new MemoryStream())
                {
                    z.CopyTo(outStream);
                    raw = outStream.ToArray();
                }

                byte[] prev = new byte[stride];
                byte[] cur = new byte[stride];
                for (int y = 0; y < h; y++)
                {
                    int rowStart = y * (stride + 1);
                    if (rowStart + 1 + stride > raw.Length)
                    {
                        break;
                    }
                    Array.Copy(raw, rowStart + 1, cur, 0, stride);
                    Unfilter(raw[rowStart], cur, prev, bpp);
                    int outRow = (h - 1 - y) * w;
                    for (int x = 0; x < w; x++)
                    {
                        int i = x * bpp;
                        float a = bpp == 4 ? cur[i + 3] / 255f : 1f;
                        result[outRow + x] = new Color(cur[i] / 255f, cur[i + 1] / 255f, cur[i + 2] / 255f, a);
                    }
                    byte[] t = prev;
                    prev = cur;
                    cur = t;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PNG decode failed: " + e.Message);
            }
            return result;
        }

        private static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int left = i >= bpp ? cur[i - bpp] : 0;
                int up = prev[i];
                int upLeft = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 1: add = left; break;
                    case 2: add = up; break;
                    case 3: add = (left + up) >> 1; break;
                    case 4:
                        {
                            int p = left + up - upLeft;
                            int pa = Math.Abs(p - left);
                            int pb = Math.Abs(p - up);
                            int pc = Math.Abs(p - upLeft);
                            add = (pa <= pb && pa <= pc) ? left : (pb <= pc ? up : upLeft);
                            break;
                        }
                    default: add = 0; break;
                }
                cur[i] = (byte)(cur[i] + add);
            }
        }

        /// <summary>An RGBA 8-bit PNG of a bottom-row-first buffer.</summary>
        public static byte[] Encode(Color[] pixels, int w, int h)
        {
            byte[] raw = new byte[h * (w * 4 + 1)];
            int p = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw[p++] = ToByte(c.r);
                    raw[p++] = ToByte(c.g);
                    raw[p++] = ToByte(c.b);
                    raw[p++] = ToByte(c.a);
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(Signature, 0, Signature.Length);
                byte[] ihdr = new byte[13];
                WriteInt(ihdr, 0, w);
                WriteInt(ihdr, 4, h);
                ihdr[8] = 8;
                ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static byte ToByte(float v)
        {
            if (v <= 0f)
            {
                return 0;
            }
            if (v >= 1f)
            {
                return 255;
            }
            return (byte)Math.Round(v * 255f);
        }

        private static void WriteInt(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24);
            b[i + 1] = (byte)(v >> 16);
            b[i + 2] = (byte)(v >> 8);
            b[i + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] typeAndData = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                typeAndData[i] = (byte)type[i];
            }
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            s.Write(typeAndData, 0, typeAndData.Length);
            byte[] crc = new byte[4];
            WriteInt(crc, 0, (int)Crc32(typeAndData));
            s.Write(crc, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
