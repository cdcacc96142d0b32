// Stand-in for Unity's rendering types Renderer, SpriteRenderer, Material, Shader, Texture, Texture2D,
// Sprite and Font (plain stand-in, nothing is drawn): values are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0
    }

    public class Renderer : Component
    {
        Material material0;
        bool ownMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return material0; }
            set
            {
                material0 = value;
                ownMaterial = false;
            }
        }

        /// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    material0 = material0 == null ? new Material((Shader)null) : new Material(material0);
                    ownMaterial = true;
                }
                return material0;
            }
            set
            {
                material0 = value;
                ownMaterial = true;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Shader : Object
    {
        /// <summary>A shader object with that name (no shader is compiled).</summary>
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    /// <summary>A material keeps its shader, render queue and the values set on it.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        internal Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, object> kv in source.properties)
            {
                properties[kv.Key] = kv.Value;
            }
            name = source.name;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            object v;
            return properties.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            properties[propertyName] = texture;
        }
    }

    public class Texture : Object
    {
        internal int texWidth;
        internal int texHeight;

        public virtual int width
        {
            get { return texWidth; }
            set { texWidth = value; }
        }

        public virtual int height
        {
            get { return texHeight; }
            set { texHeight = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture that keeps its size and the pixels written to it; LoadImage reads the size of PNG or JPEG bytes.</summary>
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The format and mipmap arguments are ignored here, while Unity uses them to create the
        /// texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            texWidth = width;
            texHeight = height;
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped in this stub, while Unity clamps or
            // repeats them according to the wrap mode.
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight)
            {
                return;
            }
            if (pixels == null || pixels.Length != texWidth * texHeight)
            {
                pixels = new Color[texWidth * texHeight];
            }
            pixels[y * texWidth + x] = color;
        }

        /// <summary>
        /// Empty in this stub: nothing is uploaded. In Unity, Apply sends the pixels that were set
        /// to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>Takes the size from PNG or JPEG bytes; false (and the size kept) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (data == null || !ImageSize(data, out w, out h))
            {
                return false;
            }
            texWidth = w;
            texHeight = h;
            pixels = null;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 9 < d.Length && d[i] == 0xFF)
            {
                byte marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }

        /// <summary>Places the textures left to right in rows (no scaling), resizes this atlas to fit
        /// and returns each one's UV rectangle.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int x = 0, y = 0, rowHeight = 0, atlasW = 1;
            int[] xs = new int[textures.Length];
            int[] ys = new int[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                int tw = textures[i] == null ? 0 : textures[i].width;
                int th = textures[i] == null ? 0 : textures[i].height;
                // Unlike Unity, no pixels are copied into the atlas. A texture wider than
                // maximumAtlasSize is not scaled down either, so the atlas can end up larger than
                // that limit.
                if (x > 0 && x + tw > maximumAtlasSize)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                xs[i] = x;
                ys[i] = y;
                x += tw + padding;
                rowHeight = Math.Max(rowHeight, th);
                atlasW = Math.Max(atlasW, x);
            }
            int atlasH = Math.Max(1, y + rowHeight);
            Rect[] rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                float tw = textures[i] == null ? 0f : textures[i].width;
                float th = textures[i] == null ? 0f : textures[i].height;
                rects[i] = new Rect((float)xs[i] / atlasW, (float)ys[i] / atlasH, tw / atlasW, th / atlasH);
            }
            texWidth = atlasW;
            texHeight = atlasH;
            pixels = null;
            return rects;
        }
    }

    public sealed class Sprite : Object
    {
        Rect spriteRect;
        Vector2 spritePivot;
        float spritePixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is normalised (0..1) within rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.spriteRect = rect;
            s.spritePivot = pivot;
            s.spritePixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit;
            if (texture != null)
            {
                s.name = texture.name;
            }
            return s;
        }

        public Texture2D texture { get; private set; }

        /// <summary>The sprite's box in local units: size = rect / pixelsPerUnit, centred against the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(spriteRect.width / spritePixelsPerUnit, spriteRect.height / spritePixelsPerUnit, 0.2f);
                Vector3 center = new Vector3((0.5f - spritePivot.x) * size.x, (0.5f - spritePivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public sealed class Font : Object
    {
    }
}
