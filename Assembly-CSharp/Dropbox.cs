using UnityEngine;

/*
 * 	Dropbox.cs - Dropbox settings (API v1: token flow sign-in, account info, files_put upload)
 */

[System.Serializable]
public class Dropbox : MonoBehaviour
{
	[System.NonSerialized]
	public static string APP_KEY = "YOUR_DROPBOX_APP_KEY";

	[System.NonSerialized]
	public static string AUTH_HOST = "www.dropbox.com";

	/// <summary>
	/// Host of the account calls; the sign-in itself needs no token request, since the token comes
	/// back in the redirect.
	/// </summary>
	[System.NonSerialized]
	public static string TOKEN_HOST = "api.dropbox.com";

	[System.NonSerialized]
	public static string CONTENT_HOST = "api-content.dropbox.com";

	[System.NonSerialized]
	public static string API_PATH = "/1/";

	/// <summary>
	/// The app's own URL the sign-in redirects to, with the token in the fragment.
	/// </summary>
	[System.NonSerialized]
	public static string DISPATCH_URI = WebServer.APPNAME.ToLower() + "autodeskdropbox://dropbox";

	/// <summary>
	/// Built once, when the class initializes, from the fields above.
	/// </summary>
	[System.NonSerialized]
	public static string OAUTH_URL = "https://" + Dropbox.AUTH_HOST + Dropbox.API_PATH + "oauth2/authorize?response_type=token&client_id=" + Dropbox.APP_KEY + "&redirect_uri=" + Dropbox.DISPATCH_URI;

	[System.NonSerialized]
	public static int TIMEOUT = 20000;

	[System.NonSerialized]
	public static int MAX_RESPONSE = 65536;

	[System.NonSerialized]
	public static int MAX_RETRIES = 3;
}
