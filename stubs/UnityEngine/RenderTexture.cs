// Stand-in for UnityEngine.RenderTexture: a render target of a size that remembers the colour a camera last cleared it to.
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class RenderTexture : Texture
    {
        // The colour the last Camera.Render cleared this target (or the screen) to; ReadPixels copies it.
        internal Color clearColor = new Color(0, 0, 0, 0);
        internal static Color screenClearColor = new Color(0, 0, 0, 1);

        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width; h = height;
        }

        public bool Create() { return true; }

        public void Release() { clearColor = new Color(0, 0, 0, 0); }
    }
}
