/*
 * Holds static settings for the cloud printing service: the host and paths for OAuth login and
 * token exchange, the API host, client credentials, the local redirect address, and limits for
 * timeout, response size and retries. Static fields are initialized in the order they are
 * declared, so each composed string below is built once, from the values above it, when the class
 * is first used.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

/*
 * 	Makerbot.cs - Makerbot Library functions
 *  Documented API: https://www.thingiverse.com/developers/
 *  Console: https://www.thingiverse.com/developers/your-apps
 */

[Serializable]
public class Makerbot : MonoBehaviour
{
    [NonSerialized] public static String TOKEN_HOST = "www.thingiverse.com";
    [NonSerialized] public static String LOGIN_PATH = "/login/oauth/authorize";
    [NonSerialized] public static String TOKEN_PATH = "/login/oauth/access_token";
    [NonSerialized] public static String API_HOST = "api.thingiverse.com";
    [NonSerialized] public static int    TIMEOUT = 20000;
    [NonSerialized] public static String LIBNAME = "MakerBot Cloud Library";
    [NonSerialized] public static String LIBNAME_SHORT = "MakerBot";
    [NonSerialized] public static String COLLECTION_NAME = 
    	"Tinkerplay";
    [NonSerialized] public static String COLLECTION_DESCR = 
        "Things created using the "+SettingsPane.APPNAME +" App for mobile phones and tablets. Check out the web site at "+SettingsPane.APPURL+".";

    [NonSerialized] public static String CLIENT_ID = "YOUR_CLIENT_ID";
    [NonSerialized] public static String CLIENT_SECRET = "YOUR_CLIENT_SECRET";

    [NonSerialized] public static String REDIRECT_URI = "http://localhost";
    [NonSerialized] public static String OAUTH_USE_URI = REDIRECT_URI + ":$$$PORT$$$";
    /// <summary>
    /// Built once from CLIENT_ID and OAUTH_USE_URI, so assigning either later leaves this string
    /// unchanged; it keeps the literal $$$PORT$$$ text rather than any port number.
    /// </summary>
    [NonSerialized] public static String OAUTH_URL =
        ("https://" + TOKEN_HOST + LOGIN_PATH +
        "?client_id=" + CLIENT_ID + "&redirect_uri=" + OAUTH_USE_URI);

    [NonSerialized] public static int MAX_RESPONSE = 65536;
    [NonSerialized] public static int MAX_RETRIES = 3;
}
