/*
 * Holds one shared, writable static string named publicLicenseKey.
 */
using UnityEngine;

public static class AndroidConstants
{
	public static string publicLicenseKey = "YOUR_GOOGLE_PLAY_PUBLIC_LICENSE_KEY";
}
