// Stand-in for UnityEngine.Texture / Texture2D: pixels held in memory (row 0 at the bottom), PNG coding through StbImageSharp / StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public class Texture2D : Texture
    {
        TextureFormat fmt;
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Allocate(width, height, format);
        }

        void Allocate(int width, int height, TextureFormat format)
        {
            w = width; h = height; fmt = format;
            pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
        }

        static int Wrap(int v, int n) { return n == 0 ? 0 : ((v % n) + n) % n; }

        static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Min(1f, Math.Max(0f, v)) * 255f);
        }

        static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        Color32 Stored(Color32 c)
        {
            if (fmt == TextureFormat.RGB24) c.a = 255;
            return c;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (pixels.Length == 0) return;
            pixels[Wrap(y, h) * w + Wrap(x, w)] = Stored(ToColor32(color));
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = ToColor(pixels[i]);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length)
                throw new ArgumentException("SetPixels: the array holds fewer pixels than the texture");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(ToColor32(colors[i]));
        }

        /// <summary>Unity leaves the contents undefined after a resize; here they are cleared.</summary>
        public bool Resize(int width, int height)
        {
            Allocate(width, height, fmt);
            return true;
        }

        /// <summary>Nothing to upload: the pixels are already in place.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Copies a rectangle of the active render target (RenderTexture.active, or the screen) to (destX, destY).
        /// Nothing is drawn, so every pixel read is the colour the target was last cleared to by Camera.Render.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            int tw = rt != null ? rt.width : Screen.width;
            int th = rt != null ? rt.height : Screen.height;
            Color32 c = Stored(ToColor32(rt != null ? rt.clearColor : RenderTexture.screenClearColor));
            int sx0 = (int)source.x, sy0 = (int)source.y;
            int sw = (int)source.width, sh = (int)source.height;
            for (int j = 0; j < sh; j++)
            {
                int sy = sy0 + j, dy = destY + j;
                if (sy < 0 || sy >= th || dy < 0 || dy >= h) continue;
                for (int i = 0; i < sw; i++)
                {
                    int sx = sx0 + i, dx = destX + i;
                    if (sx < 0 || sx >= tw || dx < 0 || dx >= w) continue;
                    pixels[dy * w + dx] = c;
                }
            }
        }

        /// <summary>PNG of the pixels, top row first as PNG wants; RGB24 gives an RGB file, the other formats RGBA.</summary>
        public byte[] EncodeToPNG()
        {
            bool rgb = fmt == TextureFormat.RGB24;
            int comp = rgb ? 3 : 4;
            byte[] data = new byte[w * h * comp];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    Color32 p = pixels[y * w + x];
                    int o = (row + x) * comp;
                    data[o] = p.r; data[o + 1] = p.g; data[o + 2] = p.b;
                    if (!rgb) data[o + 3] = p.a;
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, w, h,
                    rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replaces size and pixels with a PNG or JPEG image; PNG loads as ARGB32, JPEG as RGB24.
        /// Returns false and leaves the texture as it was when the bytes are no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try
            {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            Allocate(img.Width, img.Height, jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    int o = (row + x) * 4;
                    pixels[y * w + x] = Stored(new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]));
                }
            }
            return true;
        }
    }
}
