// Stand-in for Boo.Lang.Hash: Boo's hash literal type, a Hashtable.
using System.Collections;

namespace Boo.Lang
{
	public class Hash : Hashtable
	{
	}
}
