/*
 * Declares an empty subclass of AbstractManager in the Prime31 namespace.
 */
namespace Prime31
{
	public class EtceteraManager : AbstractManager
	{
	}
}
