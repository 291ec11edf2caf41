// Stand-in for UnityEngine.TextMesh: text shown in the 3D scene; it holds its values and draws nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
    }
}
