/*
 * Holds the Google Drive settings as static fields: the OAuth and Drive API hosts and paths,
 * client credentials, access scope, the app folder's title and description, and limits for
 * timeouts, response size, chunk size and retries. Some values are built from other fields when
 * the class is initialized.
 */
using UnityEngine;

[System.Serializable]
public class GoogleDrive : MonoBehaviour
{
	[System.NonSerialized]
	public static string APPNAME = "Tinkerplay";

	[System.NonSerialized]
	public static string APPURL = "autodesk.com/tinkerplay";

	[System.NonSerialized]
	public static string TOKEN_HOST = "accounts.google.com";

	[System.NonSerialized]
	public static string CODE_PATH = "/o/oauth2/auth";

	[System.NonSerialized]
	public static string TOKEN_PATH = "/o/oauth2/token";

	[System.NonSerialized]
	public static string API_HOST = "www.googleapis.com";

	[System.NonSerialized]
	public static string API_PATH = "/drive/v2";

	[System.NonSerialized]
	public static string CLIENT_ID = "YOUR_GOOGLE_CLIENT_ID";

	[System.NonSerialized]
	public static string CLIENT_SECRET = "YOUR_GOOGLE_CLIENT_SECRET";

	[System.NonSerialized]
	public static string REDIRECT_URI = "http://localhost";

	[System.NonSerialized]
	public static string SCOPE = "https://www.googleapis.com/auth/drive.file";

	[System.NonSerialized]
	public static string OAUTH_USE_URI = GoogleDrive.REDIRECT_URI + ":$$$PORT$$$";

	/// <summary>
	/// Static initializers run in declaration order, so this URL is built once from the fields
	/// above it. Changing CLIENT_ID, SCOPE or REDIRECT_URI later at runtime leaves OAUTH_URL as it
	/// was.
	/// </summary>
	[System.NonSerialized]
	public static string OAUTH_URL = "https://" + GoogleDrive.TOKEN_HOST + GoogleDrive.CODE_PATH + "?response_type=code&client_id=" + GoogleDrive.CLIENT_ID + "&redirect_uri=" + GoogleDrive.OAUTH_USE_URI + "&scope=" + GoogleDrive.SCOPE;

	/// <summary>
	/// Copies APPNAME's value at initialization. The uploader searches the Drive root for a folder
	/// with this title and creates one if none is found.
	/// </summary>
	[System.NonSerialized]
	public static string FOLDER_NAME = APPNAME;

	[System.NonSerialized]
	public static string ROOT_FOLDER_DESCR = "Models uploaded by " + APPNAME + " + App (" + APPURL + ").";

	[System.NonSerialized]
	public static int TIMEOUT = 20000;

	[System.NonSerialized]
	public static int MAX_RESPONSE = 65536;

	[System.NonSerialized]
	public static int LUMPSIZE = 0x10000;

	[System.NonSerialized]
	public static int MAX_RETRIES = 3;
}
