/*
 * Holds one global paused flag that Pause sets and any code can read.
 */
using UnityEngine;

public static class WindowsSnapHandler 
{
	public static bool paused;

	public static void Pause(bool p)
	{
		paused = p;
	}
}
