/*
 * Only Texture2D holds real pixels, as one Color32 array at mip level 0 whatever the format;
 * render textures, sprites, fonts, shaders and materials keep state but draw nothing, so no
 * GPU-side result is ever produced.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, EAC_R = 41, EAC_R_SIGNED = 42,
        EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49,
        ASTC_6x6 = 50, ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53, RG16 = 62, R8 = 63, ETC_RGB4Crunched = 64,
        ETC2_RGBA8Crunched = 65, RG32 = 72, RGB48 = 73, RGBA64 = 74,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
        RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28,
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; wrapModeW = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>
        /// Always true, unlike Unity, where a texture made unreadable by Apply(..., true) or by
        /// import settings reports false and refuses pixel reads.
        /// </summary>
        public virtual bool isReadable => true;
        public int mipmapCount { get; protected set; } = 1;
        public TextureDimension dimension { get; protected set; } = TextureDimension.Tex2D;
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
        public uint updateCount { get; protected set; }
        public UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat { get; protected set; } = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;
        public static int masterTextureLimit { get; set; }
        public static ulong currentTextureMemory => 0;
        /// <summary>
        /// Always IntPtr.Zero, where Unity returns the native graphics resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        public void IncrementUpdateCount() => updateCount++;
    }

    /// <summary>A texture with real RGBA32 pixels (row 0 is the bottom row, as in Unity).</summary>
    public class Texture2D : Texture
    {
        /// <summary>
        /// Pixels are kept as 8-bit RGBA for every format, so values set through Color pass through
        /// Color32 and keep only 8 bits per channel, unlike Unity, which stores the format's own
        /// layout.
        /// </summary>
        internal Color32[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            // Only level 0 is stored, so the mipLevel overloads read and write level 0, unlike
            // Unity, which addresses the given mip.
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            Allocate(width, height, new Color32(205, 205, 205, 205));
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1, linear) { }
        public Texture2D(int width, int height, UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & UnityEngine.Experimental.Rendering.TextureCreationFlags.MipChain) != 0, false)
        {
            graphicsFormat = format;
        }
        public Texture2D(int width, int height, UnityEngine.Experimental.Rendering.DefaultFormat format, UnityEngine.Experimental.Rendering.TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & UnityEngine.Experimental.Rendering.TextureCreationFlags.MipChain) != 0, false) { }

        internal void Allocate(int width, int height, Color32 fill)
        {
            if (width < 0 || height < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            if (fill.r != 0 || fill.g != 0 || fill.b != 0 || fill.a != 0)
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = fill;
        }

        public TextureFormat format => m_Format;
        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width is read-only; use Reinitialize"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height is read-only; use Reinitialize"); }
        public bool alphaIsTransparency { get; set; }
        public bool isReadableOverride { get; set; } = true;

        /// <summary>
        /// Each access builds a new 4x4 texture, unlike Unity, which returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture => Solid(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Solid(new Color32(0, 0, 0, 255));
        public static Texture2D redTexture => Solid(new Color32(255, 0, 0, 255));
        public static Texture2D grayTexture => Solid(new Color32(128, 128, 128, 255));
        public static Texture2D linearGrayTexture => Solid(new Color32(128, 128, 128, 255));
        public static Texture2D normalTexture => Solid(new Color32(128, 128, 255, 255));

        private static Texture2D Solid(Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        private int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Repeat: v %= size; if (v < 0) v += size; return v;
                case TextureWrapMode.Mirror:
                case TextureWrapMode.MirrorOnce:
                    int period = size * 2;
                    v %= period; if (v < 0) v += period;
                    return v < size ? v : period - 1 - v;
                default: return v < 0 ? 0 : (v >= size ? size - 1 : v);
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
            return m_Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];
        }
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.LerpUnclamped(Color.LerpUnclamped(a, b, fx), Color.LerpUnclamped(c, d, fx), fy);
        }
        public Color GetPixelBilinear(float u, float v, int mipLevel) => GetPixelBilinear(u, v);

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                if (m_Width == 0 || m_Height == 0) return;
                x = Wrap(x, m_Width, wrapModeU);
                y = Wrap(y, m_Height, wrapModeV);
            }
            m_Pixels[y * m_Width + x] = color;
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return r;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, m_Pixels, (y + j) * m_Width + x, blockWidth);
        }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) => SetPixels32(x, y, blockWidth, blockHeight, colors);

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture2D pixel block out of bounds: (" + x + "," + y + "," + w + "," + h + ") of " + m_Width + "x" + m_Height);
        }

        /// <summary>
        /// Only counts updates: nothing is uploaded, mipmaps are not generated, and
        /// makeNoLongerReadable leaves the pixels readable, unlike Unity.
        /// </summary>
        public void Apply() => updateCount++;
        public void Apply(bool updateMipmaps) => updateCount++;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => updateCount++;

        /// <summary>
        /// mipmapCount is not recomputed for the new size, and hasMipMap is ignored in the
        /// overloads below, while Unity sizes the mip chain to match.
        /// </summary>
        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height, default);
            return true;
        }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            return Reinitialize(width, height);
        }
        /// <summary>
        /// The GraphicsFormat argument is ignored and format keeps its old value, unlike Unity.
        /// </summary>
        public bool Reinitialize(int width, int height, UnityEngine.Experimental.Rendering.GraphicsFormat format, bool hasMipMap) => Reinitialize(width, height);

        [Obsolete("Texture2D.Resize(int, int) has been deprecated because it actually reinitializes the texture. Use Texture2D.Reinitialize(int, int) instead.")]
        public bool Resize(int width, int height) => Reinitialize(width, height);
        [Obsolete("Use Reinitialize instead.")]
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        /// <summary>Reads from the active render target: nothing is rendered here, so the block becomes transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) continue;
                    m_Pixels[y * m_Width + x] = RenderTexture.ActiveClearColor;
                }
        }
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        /// <summary>The pixels as RGBA32 bytes, bottom row first.</summary>
        public byte[] GetRawTextureData()
        {
            // Always 4 bytes per pixel in RGBA order with no mip levels, unlike Unity, which
            // returns the data in the texture's own format and includes every mip.
            var bytes = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var c = m_Pixels[i];
                bytes[i * 4] = c.r; bytes[i * 4 + 1] = c.g; bytes[i * 4 + 2] = c.b; bytes[i * 4 + 3] = c.a;
            }
            return bytes;
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // Only RGB24, Alpha8, R8, ARGB32 and BGRA32 are decoded by their layout; every other
            // format, float and compressed ones included, is read as 4-byte RGBA, unlike Unity,
            // which uses the format's own size.
            int bpp = m_Format == TextureFormat.RGB24 ? 3 : (m_Format == TextureFormat.Alpha8 || m_Format == TextureFormat.R8 ? 1 : 4);
            if (data.Length < m_Pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (bpp)
                {
                    case 1: m_Pixels[i] = m_Format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o]) : new Color32(data[o], 0, 0, 255); break;
                    case 3: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    default:
                        m_Pixels[i] = m_Format switch
                        {
                            TextureFormat.ARGB32 => new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]),
                            TextureFormat.BGRA32 => new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]),
                            _ => new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]),
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing and keeps the format, unlike Unity, which compresses the pixels and changes
        /// the format.
        /// </summary>
        public void Compress(bool highQuality) { }
        /// <summary>
        /// Returns false and packs nothing, whereas Unity's PackTextures returns a Rect[] of UV
        /// rectangles after packing into this texture.
        /// </summary>
        public bool PackTextures(Texture2D[] textures, int padding) => false;
    }

    public class RenderTexture : Texture
    {
        internal static readonly Color32 ActiveClearColor = new Color32(0, 0, 0, 0);
        private static RenderTexture s_Active;

        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(int width, int height, int depth, UnityEngine.Experimental.Rendering.GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public static RenderTexture active { get => s_Active; set => s_Active = value; }
        public override int width { get => m_Width; set => m_Width = value; }
        public override int height { get => m_Height; set => m_Height = value; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool isPowerOfTwo { get; set; }
        public int volumeDepth { get; set; } = 1;
        public bool sRGB => false;
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(m_Width, m_Height, format, depth);
        private bool m_Created;
        /// <summary>
        /// Only sets a flag: no pixels exist, so anything rendered into or read from this texture
        /// stays empty.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() => m_Created;
        public void Release() { m_Created = false; }
        public void DiscardContents() { }
        public void MarkRestoreExpected() { }
        /// <summary>
        /// Always allocates a new texture, and ReleaseTemporary below does nothing, unlike Unity,
        /// which pools temporaries for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; volumeDepth = 1; sRGB = false; useMipMap = false;
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;
        private Vector4 m_Border;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (ReferenceEquals(texture, null)) return null;
            if (rect.xMax > texture.width + 0.001f || rect.yMax > texture.height + 0.001f || rect.x < 0 || rect.y < 0)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Border = border,
                name = texture.name,
            };
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
            => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);

        public Texture2D texture => m_Texture;
        public Texture2D associatedAlphaSplitTexture => null;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        public bool packed => false;
        public SpritePackingMode packingMode => SpritePackingMode.Rectangle;
        public Bounds bounds => new Bounds(new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f));
        /// <summary>
        /// Pixel positions measured from the rect's lower-left corner, unlike Unity, which gives
        /// local-space units relative to the pivot.
        /// </summary>
        public Vector2[] vertices => new[] { Vector2.zero, new Vector2(m_Rect.width, 0), new Vector2(0, m_Rect.height), new Vector2(m_Rect.width, m_Rect.height) };
        public Vector2[] uv => new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
        public ushort[] triangles => new ushort[] { 0, 2, 1, 2, 3, 1 };
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int bearing { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; fontNames = new[] { name }; }

        public static event Action<Font> textureRebuilt;
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int ascent => 16;
        public int fontSize => 16;
        public int lineHeight => 19;
        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "Arial");
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static string[] GetPathsToOSFonts() => new string[0];
        public static int GetMaxVertsForString(string str) => str == null ? 0 : str.Length * 4 + 4;
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        /// <summary>
        /// Always succeeds with metrics made up from the size: size 20 gives advance 11 and width
        /// 10. Unity instead returns false for characters not yet requested into the font texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int s = size > 0 ? size : fontSize;
            info = new CharacterInfo { index = ch, size = s, style = style, advance = (int)Math.Round(s * 0.55f), glyphWidth = (int)Math.Round(s * 0.5f), glyphHeight = s, maxY = s, maxX = (int)Math.Round(s * 0.5f) };
            return true;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        private Shader() { }

        /// <summary>Every shader name is found (nothing is rendered).</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Ids)
                foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key;
            return "#" + id;
        }

        public bool isSupported => true;
        public int renderQueue => 2000;
        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = -1;
        /// <summary>
        /// Global keywords and the global values below are discarded, so IsKeywordEnabled is always
        /// false, unlike Unity, which keeps global shader state.
        /// </summary>
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static bool IsKeywordEnabled(string keyword) => false;
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalInt(string name, int value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
        public static void WarmupAllShaders() { }
    }

    /// <summary>A property bag (nothing is rendered): values set are read back.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) return;
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
            foreach (var k in source.m_Keywords) m_Keywords.Add(k);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount => 1;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public string[] shaderKeywords { get => new List<string>(m_Keywords).ToArray(); set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); } }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        private T Get<T>(string name, T def) => m_Props.TryGetValue(name, out var v) && v is T t ? t : def;

        /// <summary>
        /// True only for names already set, plus _Color and _MainTex, unlike Unity, which asks the
        /// shader.
        /// </summary>
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public bool HasProperty(int nameID) => HasProperty(Shader.IDToName(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IDToName(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) ? (v is float f ? f : v is int i ? i : 0f) : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IDToName(nameID));
        public void SetInt(string name, int value) => m_Props[name] = value;
        public void SetInt(int nameID, int value) => SetInt(Shader.IDToName(nameID), value);
        public int GetInt(string name) => m_Props.TryGetValue(name, out var v) ? (v is int i ? i : v is float f ? (int)f : 0) : 0;
        public int GetInt(int nameID) => GetInt(Shader.IDToName(nameID));
        public void SetInteger(string name, int value) => SetInt(name, value);
        public int GetInteger(string name) => GetInt(name);
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IDToName(nameID), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : new Color(0, 0, 0, 0));
        public Color GetColor(int nameID) => GetColor(Shader.IDToName(nameID));
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IDToName(nameID), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.IDToName(nameID));
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IDToName(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IDToName(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public void SetFloatArray(string name, float[] values) => m_Props[name] = values;
        public void SetColorArray(string name, Color[] values) => m_Props[name] = values;
        public void SetVectorArray(string name, Vector4[] values) => m_Props[name] = values;
        public void SetBuffer(string name, object value) { }
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public bool SetPass(int pass) => true;
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (ReferenceEquals(mat, null)) return;
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
        }
        public void SetOverrideTag(string tag, string val) => m_Props["tag:" + tag] = val;
        /// <summary>
        /// Only tags set by SetOverrideTag are found, and searchFallbacks is ignored, unlike Unity,
        /// which also reads the shader's own tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => Get("tag:" + tag, defaultValue);
        /// <summary>
        /// Does nothing, unlike Unity, which blends the properties of start and end.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6, R8G8B8_UNorm = 7,
        R8G8B8A8_UNorm = 8, R8_SNorm = 9, R8G8_SNorm = 10, R8G8B8_SNorm = 11, R8G8B8A8_SNorm = 12, R8_UInt = 13, R8G8_UInt = 14,
        R8G8B8_UInt = 15, R8G8B8A8_UInt = 16, R16_UNorm = 21, R16G16B16A16_UNorm = 24, R16_SFloat = 45, R16G16B16A16_SFloat = 48,
        R32_SFloat = 49, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 58, B8G8R8A8_UNorm = 59, D16_UNorm = 90, D24_UNorm_S8_UInt = 92,
        D32_SFloat = 93,
    }

    public enum DefaultFormat { LDR = 0, HDR = 1, DepthStencil = 2, Shadow = 3, Video = 4 }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, DontInitializePixels = 4, Crunch = 64, DontUploadUponCreate = 1024, IgnoreMipmapLimit = 2048 }

    public enum FormatUsage { Sample = 0, Linear = 1, Sparse = 2, Render = 4, Blend = 5, GetPixels = 6, SetPixels = 7, SetPixels32 = 8, ReadPixels = 9, LoadStore = 10, MSAA2x = 11, MSAA4x = 12, MSAA8x = 13 }
}
