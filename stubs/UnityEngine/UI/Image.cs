// Stand-in for UnityEngine.UI.Image: a uGUI graphic (nothing is drawn) that takes the clicks on its rectangle, as a raycast target does.
namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
	}
}
