// Stand-in for UnityScript.Lang.Extensions: UnityScript's "length" on built-in arrays.
namespace UnityScript.Lang
{
	public static class Extensions
	{
		public static int get_length(System.Array array)
		{
			return array.Length;
		}
	}
}
