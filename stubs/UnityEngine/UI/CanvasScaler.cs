// Stand-in for UnityEngine.UI.CanvasScaler: a plain component (no canvas is laid out).
namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
	}
}
