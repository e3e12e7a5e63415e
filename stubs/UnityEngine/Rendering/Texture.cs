// Stand-in for the Unity engine (headless): Texture, Texture2D (real pixels, PNG loading) and
// RenderTexture (a size and settings; nothing renders into it).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, BGRA32 = 14, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _px;
        static Texture2D _white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored, so no mip levels or colour-space flag are kept. Unity
        /// builds a mip chain when mipChain is true and treats the texture as linear data when
        /// linear is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // Pixels are Color32 whatever the format, so formats without alpha or with fewer bits
            // still keep four 8-bit channels. Unity stores texels in the given format, and
            // GetPixel on an RGB24 texture gives alpha 1.
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }
        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }

        /// <summary>A 4x4 opaque white texture shared by everyone.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < _white._px.Length; i++) _white._px[i] = new Color32(255, 255, 255, 255);
                }
                return _white;
            }
        }

        void Resize(int w, int h)
        {
            base.width = Math.Max(0, w); base.height = Math.Max(0, h);
            _px = new Color32[base.width * base.height];
        }

        /// <summary>Row 0 is the bottom row. Points outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            // Unity clamps or repeats such points according to wrapMode and still writes them,
            // whereas this stub drops them.
            if (x >= 0 && y >= 0 && x < width && y < height) _px[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here and wrapMode is ignored. Unity
            // repeats them when wrapMode is Repeat, which is the default.
            x = Math.Clamp(x, 0, Math.Max(0, width - 1)); y = Math.Clamp(y, 0, Math.Max(0, height - 1));
            return _px.Length == 0 ? new Color(0f, 0f, 0f, 0f) : (Color)_px[y * width + x];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < _px.Length)
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data provided");
            Array.Copy(colors, _px, _px.Length);
        }

        public Color32[] GetPixels32() => (Color32[])_px.Clone();

        /// <summary>Uploads to the GPU in Unity; the pixels are already in place here.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored, so GetPixel and GetPixels32 keep working. In Unity,
        /// pixel reads fail once it has been passed as true.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Decodes a PNG into this texture, resizing it. Other formats fail.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored. JPG data, which Unity's LoadImage also decodes, returns
            // false here and leaves the texture unchanged.
            if (!Png.Decode(data, out int w, out int h, out var topDown)) return false;
            Resize(w, h);
            for (int y = 0; y < h; y++) Array.Copy(topDown, (h - 1 - y) * w, _px, y * w, w);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }

        /// <summary>The target GL calls and blits go to; null for the screen.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        /// <summary>Would allocate the GPU surface; nothing to allocate headless.</summary>
        public bool Create() => true;
        public void Release() { }
    }

    /// <summary>Just enough PNG to read 8- and 16-bit non-interlaced images and write a plain one.</summary>
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] _crc;

        internal static bool Decode(byte[] data, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            try
            {
                for (int p = 8; p + 8 <= data.Length;)
                {
                    int len = BE(data, p); string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                    int at = p + 8;
                    if (kind == "IHDR") { w = BE(data, at); h = BE(data, at + 4); depth = data[at + 8]; type = data[at + 9]; interlace = data[at + 12]; }
                    else if (kind == "PLTE") palette = Slice(data, at, len);
                    else if (kind == "tRNS") trns = Slice(data, at, len);
                    else if (kind == "IDAT") idat.Write(data, at, len);
                    else if (kind == "IEND") break;
                    p = at + len + 4;
                }
                int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
                if (w <= 0 || h <= 0 || channels == 0 || interlace != 0 || (depth != 8 && depth != 16) || (type == 3 && (depth != 8 || palette == null)))
                    return false;
                int bpp = channels * depth / 8, stride = w * bpp;
                var raw = new MemoryStream();
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
                byte[] src = raw.ToArray();
                if (src.Length < h * (stride + 1)) return false;
                var cur = new byte[stride]; var prev = new byte[stride];
                px = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = src[y * (stride + 1)];
                    Array.Copy(src, y * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int add = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                        cur[i] = (byte)(cur[i] + add);
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int o = x * bpp, step = depth / 8;
                        byte Ch(int k) => cur[o + k * step];
                        px[y * w + x] = type switch
                        {
                            0 => new Color32(Ch(0), Ch(0), Ch(0), 255),
                            2 => new Color32(Ch(0), Ch(1), Ch(2), 255),
                            3 => new Color32(palette[cur[o] * 3], palette[cur[o] * 3 + 1], palette[cur[o] * 3 + 2], trns != null && cur[o] < trns.Length ? trns[cur[o]] : (byte)255),
                            4 => new Color32(Ch(0), Ch(0), Ch(0), Ch(1)),
                            _ => new Color32(Ch(0), Ch(1), Ch(2), Ch(3)),
                        };
                    }
                    var t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception) { px = null; return false; }
        }

        /// <summary>An opaque black RGB image of the given size.</summary>
        internal static byte[] Blank(int w, int h)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[w * 3 + 1];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            PutBE(ihdr, 0, w); PutBE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string kind, byte[] body)
        {
            var head = new byte[8];
            PutBE(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
            s.Write(head, 0, 8); s.Write(body, 0, body.Length);
            uint c = 0xFFFFFFFFu;
            c = Crc(c, head, 4, 4); c = Crc(c, body, 0, body.Length);
            var tail = new byte[4]; PutBE(tail, 0, (int)~c); s.Write(tail, 0, 4);
        }

        static uint Crc(uint c, byte[] b, int start, int count)
        {
            if (_crc == null)
            {
                _crc = new uint[256];
                for (uint n = 0; n < 256; n++) { uint v = n; for (int k = 0; k < 8; k++) v = (v & 1) != 0 ? 0xEDB88320u ^ (v >> 1) : v >> 1; _crc[n] = v; }
            }
            for (int i = start; i < start + count; i++) c = _crc[(c ^ b[i]) & 0xFF] ^ (c >> 8);
            return c;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        static void PutBE(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }
        static byte[] Slice(byte[] d, int at, int len) { var r = new byte[len]; Array.Copy(d, at, r, 0, len); return r; }
    }
}
