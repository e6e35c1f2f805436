// Stand-in for the Unity engine: Texture, Texture2D (pixels kept in a Color32 array) and RenderTexture, with their enums.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, R8 = 63, NV21 = 1001
    }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGB64, ARGBFloat, RGFloat, RGHalf, RFloat, RHalf, R8 }

    public class Texture : Object
    {
        /// <summary>
        /// Only stored: no texture's resolution changes, unlike Unity, where this reduces the
        /// mipmap level textures are shown at.
        /// </summary>
        public static int masterTextureLimit { get; set; }

        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        static Texture2D s_White;

        Color32[] m_Pixels;
        TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored and only one level of pixels is kept, unlike Unity,
        /// which makes mipmap levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color32[width * height];
        }
        Texture2D() : this(4, 4) { }

        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Filled(Color.white, "UnityWhite")); } }

        static Texture2D Filled(Color color, string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = color;
            return t;
        }

        public TextureFormat format { get { return m_Format; } }
        public override int width { get { return m_Width; } set { throw new NotSupportedException("A Texture2D's size is fixed."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("A Texture2D's size is fixed."); } }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) { return m_Pixels.Length == 0 ? Color.clear : (Color)m_Pixels[Index(x, y)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }
        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        /// <summary>
        /// Apply does nothing here because pixel calls work on the stored array directly, unlike
        /// Unity, which uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        static int BytesPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: case TextureFormat.R8: case TextureFormat.NV21: return 1;
                case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.RGB565: case TextureFormat.R16:
                case TextureFormat.RHalf: case TextureFormat.YUY2: return 2;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGHalf: case TextureFormat.RFloat: return 4;
                case TextureFormat.RGBAHalf: case TextureFormat.RGFloat: return 8;
                case TextureFormat.RGBAFloat: return 16;
                default: return 4;
            }
        }

        public void LoadRawTextureData(IntPtr data, int size)
        {
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, size);
            LoadRawTextureData(bytes);
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(m_Format);
            if (data.Length < m_Pixels.Length * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: m_Pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: case TextureFormat.NV21: m_Pixels[i] = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    case TextureFormat.ARGB32: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RGBA4444:
                    case TextureFormat.ARGB4444:
                        {
                            int v = data[o] | (data[o + 1] << 8);
                            byte n0 = (byte)(((v >> 12) & 15) * 17), n1 = (byte)(((v >> 8) & 15) * 17), n2 = (byte)(((v >> 4) & 15) * 17), n3 = (byte)((v & 15) * 17);
                            m_Pixels[i] = m_Format == TextureFormat.RGBA4444 ? new Color32(n0, n1, n2, n3) : new Color32(n1, n2, n3, n0);
                            break;
                        }
                    case TextureFormat.RGB565:
                        {
                            int v = data[o] | (data[o + 1] << 8);
                            m_Pixels[i] = new Color32((byte)(((v >> 11) & 31) * 255 / 31), (byte)(((v >> 5) & 63) * 255 / 63), (byte)((v & 31) * 255 / 31), 255);
                            break;
                        }
                    // Half, float and 16-bit formats keep only their first raw byte or two, as red
                    // and green, unlike Unity, which decodes the full values.
                    default: m_Pixels[i] = new Color32(data[o], bpp > 1 ? data[o + 1] : (byte)0, 0, 255); break;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Create reports success without allocating anything, and Release does nothing, unlike
        /// Unity, which creates and frees the GPU texture.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }
    }
}
