// Stand-in for UnityEngine.Light, Skybox and RenderSettings: they hold their values; nothing is lit or drawn.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public float intensity = 1f;
        public float range = 10f;
    }

    public class Skybox : Behaviour
    {
        public Material material;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
