// Stand-in for UnityScript.Lang.UnityBuiltins: UnityScript's global parseInt and parseFloat.
using System.Globalization;

namespace UnityScript.Lang
{
	public static class UnityBuiltins
	{
		/// <summary>As Unity's: the whole string must be an integer (FormatException otherwise).</summary>
		public static int parseInt(string value)
		{
			return int.Parse(value, CultureInfo.InvariantCulture);
		}

		public static float parseFloat(int value)
		{
			return value;
		}
	}
}
