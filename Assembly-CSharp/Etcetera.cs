using Prime31;

/// <summary>
/// The app's short calls into the Etcetera plugin.
/// </summary>
public static class Etcetera
{
	public static void OneButtonAlert(string title, string message, string button)
	{
		EtceteraAndroid.showAlert(title, message, button);
	}

	/// <summary>
	/// Takes down the plugin's activity spinner. The app never puts one up on this platform, so
	/// there is nothing to take down.
	/// </summary>
	public static void StopActivityView()
	{
	}
}
