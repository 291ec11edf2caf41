// Stand-in for Boo.Lang.ICallable: the Boo runtime's interface for an object that can be called.
namespace Boo.Lang
{
	public interface ICallable
	{
		object Call(object[] args);
	}
}
