// Stand-in of Unity's textures and sprites: Texture2D holds its pixels, RenderTexture + Graphics.Blit copy pixels, Sprite keeps texture/rect/pivot.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    /// <summary>Base of textures: size and a pixel buffer (rows bottom to top).</summary>
    public partial class Texture : Object
    {
        internal Color[] _pixels = new Color[0];
        private int _width;
        private int _height;

        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal void Allocate(int w, int h)
        {
            _width = w;
            _height = h;
            _pixels = new Color[Math.Max(0, w * h)];
        }

        /// <summary>Nearest pixel at normalised coordinates (clamped).</summary>
        internal Color Sample(float u, float v)
        {
            if (_pixels.Length == 0)
            {
                return Color.clear;
            }
            int x = Mathf.Clamp((int)(u * _width), 0, _width - 1);
            int y = Mathf.Clamp((int)(v * _height), 0, _height - 1);
            return _pixels[y * _width + x];
        }
    }

    /// <summary>Texture whose pixels are read and written; Apply(_, true) makes it unreadable (GetPixels then throws).</summary>
    public partial class Texture2D : Texture
    {
        /// <summary>
        /// mipChain is ignored, so this stub keeps only one pixel level. Unity allocates mipmaps
        /// when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Allocate(width, height); format = textureFormat; }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;

        private void CheckReadable()
        {
            if (!isReadable)
            {
                throw new InvalidOperationException($"Texture '{name}' is not readable.");
            }
        }

        public Color[] GetPixels() { CheckReadable(); return (Color[])_pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors.Length != _pixels.Length)
            {
                throw new ArgumentException("SetPixels: wrong number of colours.");
            }
            Array.Copy(colors, _pixels, colors.Length);
        }

        /// <summary>
        /// Pixels are never uploaded here, so SetPixels changes are seen by Graphics.Blit at once.
        /// In Unity the GPU sees them only after Apply.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { CheckReadable(); if (makeNoLongerReadable) { isReadable = false; } }

        /// <summary>Copies a block of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture rt = RenderTexture.active;
            // This stub throws when no RenderTexture is active, whereas Unity then reads from the
            // screen.
            if (rt == null)
            {
                throw new InvalidOperationException("ReadPixels: no active RenderTexture.");
            }
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
                    {
                        _pixels[dy * width + dx] = rt._pixels[sy * rt.width + sx];
                    }
                }
            }
        }
    }

    /// <summary>GPU-side texture: pixels are written by Graphics.Blit and read back with Texture2D.ReadPixels.</summary>
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { Allocate(width, height); this.depth = depth; }

        public int depth { get; set; }
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Every call allocates a new texture, and ReleaseTemporary destroys it. Unity reuses
        /// temporary textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture(width, height, depthBuffer) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                Object.DestroyImmediate(temp);
            }
        }
    }

    public static partial class Graphics
    {
        /// <summary>Scales the source's pixels (nearest sample) into dest, readable or not.</summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        /// <summary>Dest pixel at uv samples the source at offset + uv * scale.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (source == null || target == null)
            {
                return;
            }
            for (int y = 0; y < target.height; y++)
            {
                for (int x = 0; x < target.width; x++)
                {
                    // Sampling is always nearest-pixel and clamped, whatever the source's
                    // filterMode and wrapMode. In Unity, Bilinear filtering blends neighbouring
                    // pixels and Repeat tiles the texture.
                    target._pixels[y * target.width + x] = source.Sample(offset.x + (x + 0.5f) / target.width * scale.x, offset.y + (y + 0.5f) / target.height * scale.y);
                }
            }
        }
    }

    /// <summary>A rectangle of a texture with a pivot.</summary>
    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        /// <summary>pivot is normalised (0..1) as the caller passes it; Sprite.pivot gives it in pixels as the engine does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture != null ? texture.name : "",
            };
        }
    }
}
