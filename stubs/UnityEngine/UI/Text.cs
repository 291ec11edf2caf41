// Stand-in for UnityEngine.UI.Text: a uGUI label holding its string (nothing is drawn).
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public virtual string text { get; set; } = "";
	}
}
