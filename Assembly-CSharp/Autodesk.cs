using UnityEngine;

/*
 * 	Autodesk.cs - Autodesk 123D and Spark settings
 */

[System.Serializable]
public class Autodesk : MonoBehaviour
{
	[System.NonSerialized]
	public static string LIBNAME = "Autodesk 123D";

	/// <summary>
	/// The app's own URL both sign-ins redirect to: 123D adds a "tokenkey", Spark a "code".
	/// </summary>
	[System.NonSerialized]
	public static string REDIRECT_URI = WebServer.APPNAME.ToLower() + "autodeskdropbox://autodesk";

	[System.NonSerialized]
	public static string A123D_LOGIN_HOST = "www.123dapp.com";

	[System.NonSerialized]
	public static string A123D_LOGIN_PATH = "/login/authorize";

	[System.NonSerialized]
	public static string A123D_API_HOST = "api.123dapp.com";

	[System.NonSerialized]
	public static string A123D_API_PATH = "/api/v1";

	[System.NonSerialized]
	public static string A123D_AFC_CODE = "YOUR_123D_AFC_CODE";

	[System.NonSerialized]
	public static string A123D_CLIENT_SECRET = "YOUR_123D_CLIENT_SECRET";

	[System.NonSerialized]
	public static string A123D_LOGIN_SECRET = "YOUR_123D_LOGIN_SECRET";

	/// <summary>
	/// Built once, when the class initializes, from the fields above.
	/// </summary>
	[System.NonSerialized]
	public static string A123D_OAUTH_URL = "https://" + Autodesk.A123D_LOGIN_HOST + Autodesk.A123D_LOGIN_PATH + "?afc=" + Autodesk.A123D_AFC_CODE + "&redirect_uri=" + Autodesk.REDIRECT_URI;

	[System.NonSerialized]
	public static string SPARK_API_HOST = "api.spark.autodesk.com";

	[System.NonSerialized]
	public static string SPARK_API_PATH = "/api/v1";

	[System.NonSerialized]
	public static string SPARK_CLIENT_ID = "YOUR_SPARK_CLIENT_ID";

	[System.NonSerialized]
	public static string SPARK_CLIENT_SECRET = "YOUR_SPARK_CLIENT_SECRET";

	/// <summary>
	/// Base64 of "client id:client secret" for the token request's Basic authorization.
	/// </summary>
	[System.NonSerialized]
	public static string SPARK_BASIC_KEY = "YOUR_SPARK_BASIC_KEY";

	/// <summary>
	/// Sent as the "publish" flag of a new asset; uploads stay private.
	/// </summary>
	[System.NonSerialized]
	public static string PUBLISH_ASSET = "false";

	[System.NonSerialized]
	public static int TIMEOUT = 20000;

	[System.NonSerialized]
	public static int MAX_RESPONSE = 65536;

	[System.NonSerialized]
	public static int MAX_RETRIES = 3;
}
