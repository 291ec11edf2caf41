// Stand-in for UnityEngine.SystemInfo: facts about this machine.
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}
}
