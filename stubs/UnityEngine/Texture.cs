// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture and Sprite. Pixels live in a Color[] buffer
// (rows bottom first); LoadImage reads PNG/JPEG sizes (PNG pixels are decoded when asked for) and EncodeToPNG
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
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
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

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            name = "";
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            this.format = format;
        }

        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }

        public TextureFormat format { get; private set; }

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
        /// Takes the size of a PNG (IHDR) or JPEG (SOF) image; PNG pixels are decoded when first
        /// needed. Other data leaves the texture as it was and returns false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (PngCodec.ReadSize(data, out w, out h))
            {
                m_Width = w;
                m_Height = h;
                format = TextureFormat.ARGB32;
                m_Pixels = null;
                m_PngBytes = (byte[])data.Clone();
                return true;
            }
            if (ReadJpegSize(data, out w, out h))
            {
                m_Width = w;
                m_Height = h;
                format = TextureFormat.RGB24;
                m_Pixels = null;
                m_PngBytes = null;
                return true;
            }
            return false;
        }

        private static bool ReadJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF)
                {
                    return false;
                }
                byte marker = d[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += 2;
                    continue;
                }
                int len = (d[i + 2] << 8) | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    if (i + 8 >= d.Length)
                    {
                        return false;
                    }
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                if (marker == 0xD9 || marker == 0xDA)
                {
                    return false;
                }
                i += 2 + len;
            }
            return false;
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

        public void Apply()
        {
        }

        /// <summary>
        /// Reads a rectangle of the active RenderTexture into this texture at (destX, destY). With
        /// no active target the screen is read, and the screen keeps nothing drawn: opaque black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color[] dst = PixelBuffer(true);
            RenderTexture rt = RenderTexture.active;
            Color[] src = rt == null ? null : rt.PixelBuffer(false);
            int sw = rt == null ? Screen.width : rt.width;
            int sh = rt == null ? Screen.height : rt.height;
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
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
                    {
                        continue;
                    }
                    dst[dy * m_Width + dx] = src == null ? new Color(0f, 0f, 0f, 1f) : src[sy * sw + sx];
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
        private Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            name = "";
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        public static RenderTexture active { get; set; }

        internal override Object CloneAsset()
        {
            RenderTexture copy = (RenderTexture)base.CloneAsset();
            copy.m_Pixels = m_Pixels == null ? null : (Color[])m_Pixels.Clone();
            return copy;
        }

        public override int width { get { return m_Width; } set { m_Width = value; m_Pixels = null; } }
        public override int height { get { return m_Height; } set { m_Height = value; m_Pixels = null; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>Only allocated once something is drawn into it (Blit from pixels, Camera.Render).</summary>
        internal override Color[] PixelBuffer(bool create)
        {
            if (m_Pixels == null && create)
            {
                m_Pixels = new Color[Math.Max(0, m_Width) * Math.Max(0, m_Height)];
            }
            return m_Pixels;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        }

        /// <summary>Reuses a released texture of the same size, depth and format, else makes one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTextureFormat f = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            lock (s_Pool)
            {
                for (int i = 0; i < s_Pool.Count; i++)
                {
                    RenderTexture rt = s_Pool[i];
                    if (rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == f)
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
            return new RenderTexture(width, height, depthBuffer, f);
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
                    s_Pool.Add(temp);
                }
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>pivot is given normalized (0..1) and kept in pixels, as the engine reports it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if ((object)texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            Sprite s = new Sprite();
            s.name = "";
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return s;
        }
    }

    /// <summary>PNG size reading, decoding (8-bit outputs from any bit depth, non-interlaced) and RGBA8 encoding.</summary>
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

        /// <summary>Decodes to a w×h buffer, bottom row first. Undecodable data gives a clear buffer.</summary>
        public static Color[] Decode(byte[] d, int w, int h)
        {
            Color[] result = new Color[w * h];
            try
            {
                int bitDepth = d[24];
                int colorType = d[25];
                int interlace = d[28];
                if (interlace != 0)
                {
                    Debug.LogWarning("PNG: interlaced images are not decoded by the stand-in");
                    return result;
                }
                byte[] palette = null;
                byte[] paletteAlpha = null;
                int[] transparentKey = null;
                MemoryStream idat = new MemoryStream();
                int pos = 8;
                while (pos + 8 <= d.Length)
                {
                    int len = ReadInt(d, pos);
                    string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                    int data = pos + 8;
                    if (type == "IDAT")
                    {
                        idat.Write(d, data, len);
                    }
                    else if (type == "PLTE")
                    {
                        palette = new byte[len];
                        Array.Copy(d, data, palette, 0, len);
                    }
                    else if (type == "tRNS")
                    {
                        if (colorType == 3)
                        {
                            paletteAlpha = new byte[len];
                            Array.Copy(d, data, paletteAlpha, 0, len);
                        }
                        else if (colorType == 0 && len >= 2)
                        {
                            transparentKey = new int[] { (d[data] << 8) | d[data + 1] };
                        }
                        else if (colorType == 2 && len >= 6)
                        {
                            transparentKey = new int[] { (d[data] << 8) | d[data + 1], (d[data + 2] << 8) | d[data + 3], (d[data + 4] << 8) | d[data + 5] };
                        }
                    }
                    else if (type == "IEND")
                    {
                        break;
                    }
                    pos = data + len + 4;
                }

                int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : 4;
                int bitsPerPixel = channels * bitDepth;
                int bpp = Math.Max(1, bitsPerPixel / 8);
                int stride = (w * bitsPerPixel + 7) / 8;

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
                int maxSample = (1 << bitDepth) - 1;
                for (int y = 0; y < h; y++)
                {
                    int rowStart = y * (stride + 1);
                    if (rowStart + 1 + stride > raw.Length)
                    {
                        break;
                    }
                    int filter = raw[rowStart];
                    Array.Copy(raw, rowStart + 1, cur, 0, stride);
                    Unfilter(filter, cur, prev, bpp);

                    int outRow = (h - 1 - y) * w;
                    int[] s = new int[channels];
                    for (int x = 0; x < w; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            s[c] = Sample(cur, x * channels + c, bitDepth);
                        }
                        float r, g, b, a = 1f;
                        if (colorType == 3)
                        {
                            int idx = s[0];
                            r = palette != null && idx * 3 + 2 < palette.Length ? palette[idx * 3] / 255f : 0f;
                            g = palette != null && idx * 3 + 2 < palette.Length ? palette[idx * 3 + 1] / 255f : 0f;
                            b = palette != null && idx * 3 + 2 < palette.Length ? palette[idx * 3 + 2] / 255f : 0f;
                            if (paletteAlpha != null && idx < paletteAlpha.Length)
                            {
                                a = paletteAlpha[idx] / 255f;
                            }
                        }
                        else if (channels <= 2)
                        {
                            r = g = b = (float)s[0] / maxSample;
                            if (channels == 2)
                            {
                                a = (float)s[1] / maxSample;
                            }
                            else if (transparentKey != null && s[0] == transparentKey[0])
                            {
                                a = 0f;
                            }
                        }
                        else
                        {
                            r = (float)s[0] / maxSample;
                            g = (float)s[1] / maxSample;
                            b = (float)s[2] / maxSample;
                            if (channels == 4)
                            {
                                a = (float)s[3] / maxSample;
                            }
                            else if (transparentKey != null && s[0] == transparentKey[0] && s[1] == transparentKey[1] && s[2] == transparentKey[2])
                            {
                                a = 0f;
                            }
                        }
                        result[outRow + x] = new Color(r, g, b, a);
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

        private static int Sample(byte[] row, int index, int bitDepth)
        {
            if (bitDepth == 8)
            {
                return row[index];
            }
            if (bitDepth == 16)
            {
                return (row[index * 2] << 8) | row[index * 2 + 1];
            }
            int bitPos = index * bitDepth;
            int shift = 8 - bitDepth - (bitPos % 8);
            return (row[bitPos / 8] >> shift) & ((1 << bitDepth) - 1);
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
