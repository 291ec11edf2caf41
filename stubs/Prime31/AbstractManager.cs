// Stand-in for Prime31.AbstractManager: the MonoBehaviour base of the plugin's event managers.
namespace Prime31
{
	public class AbstractManager : UnityEngine.MonoBehaviour
	{
	}
}
