using System;
using UnityEngine;
using System.Text;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class OAuthServer : WebServer
{
    [NonSerialized] public static int MIN_PORT = 2000;
    [NonSerialized] public static int MAX_PORT = 3000;
    [NonSerialized] public static int MAX_ATTEMPTS = 10;

    private String appOpenUrl;
    private String callbackUrl;
    private Action<String> callback; 
    private int chosenPort;
    private float updateTime;
    private String lastURL;
    private float timeLastURL;
    
    public OAuthServer()
    {
        chosenPort = -1;
        lastURL = String.Empty;
    }
    
    /// <summary>
    /// Replaces the callback on every call, even when a listener already exists; in that case it
    /// returns true without rebinding. cb must be a Boo ICallable that accepts one string.
    /// </summary>
    public override bool StartServer(object cb, int numWorkers)
    {
        this.callback = delegate(String url) { ((Boo.Lang.ICallable) cb).Call(new object[] { url }); };
        if (listener == null)
        {
            String thisIP = "127.0.0.1";
            listener?.Close();
            int i;
            for (i = 0; i < MAX_ATTEMPTS; i++)
            {
		        try
			    {
                    // Random.Range with int arguments excludes the upper bound, so ports run from
                    // 2000 to 2999. A failed bind logs the error and tries another port.
                    chosenPort = UnityEngine.Random.Range(MIN_PORT, MAX_PORT);
                    listener = new WrapListenerSocket(thisIP, chosenPort, ListenerHandler);
				}
			    catch (Exception ex)
			    {
                    Debug.Log("OAuth: failed to bind or listen to port " + chosenPort + ": " + ex);
                    continue;
                }
                break;
            }
            // The loop leaves early only through break, so i below MAX_ATTEMPTS means a listener
            // was created.
            if (i < MAX_ATTEMPTS)
            {
                Debug.Log("Started OAuth server on " + thisIP + ":" + chosenPort);
                StartThreads(numWorkers);
            }
            else
            {
                chosenPort = -1;
                Debug.Log("Failed to start OAuth server, tried " + MAX_ATTEMPTS + " times.");
                return false;
            }
        }
        return true;
    }

    public virtual int ListeningPort() { return chosenPort; }

    public virtual void Update()
    {
        updateTime = UnityEngine.Time.time;
        // The app URL is opened before the callback runs, and each field is cleared after use so
        // that a stored request is acted on once.
        if (appOpenUrl != null)
        {
            Application.OpenURL(appOpenUrl);
            appOpenUrl = null;
        }
        if (callbackUrl != null)
        {
            callback(callbackUrl);
            callbackUrl = null;
        }
    }

    protected override void RequestHandler(object task)
    {
        try
        {
            Http http = (Http)task;
            String headline = http.ReadLine();
            if (headline.ToLower().StartsWith("get /favicon.ico"))
            {
                http.SendMessage("HTTP/1.1 404 File not found\r\n" +
                    "Content-Length: 0\r\n" + "\r\n");
                SimpleThreadPool.Log("Sent a 404 for /favicon.ico");
                return;
            }
            SimpleThreadPool.Log("Received OAUth callback headline: " + headline);
            // send 200 OK response
            byte[] txt = Encoding.UTF8.GetBytes(
                "<HTML><BODY><h1>" + TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_COMPLETED_TITLE") + "</h1>\n" +
                "<h3>" + string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_COMPLETED_MESSAGE"), SettingsPane.APPNAME) +
                "</h3></BODY></HTML>");
            http.SendMessage(
                "HTTP/1.1 200 OK\r\n" + 
                "Content-Type: text/html\r\n" +
                "Content-Length: " + txt.Length + "\r\n" +
                "connection: close\r\n\r\n",
                txt);
            SimpleThreadPool.Log("Sent 200 OK response");

            // http://localhost:7000/?code=xxx&state=yyy
            string[] tokens = Http.ParseHeadline(headline, new String[] { "GET" });
            // tokens[1] is the request target of the GET line. The 200 page has already been sent,
            // so ignored duplicates still receive it.
            String fullURL = tokens[1];
            // For example, a URL first seen at updateTime 10 is ignored if it arrives again at 13,
            // since 3 is not over 5, but accepted at 16. A different URL is accepted at once.
            if (fullURL != lastURL || updateTime - timeLastURL > 5)
            {
                lastURL = fullURL;
                timeLastURL = updateTime;
                http.Close();
                appOpenUrl = "tinkerplayautodeskdropbox://";
                callbackUrl = fullURL;
            }
            else
            {
                SimpleThreadPool.Log("Detected extraneous callback, ignoring");
                http.Close();
            }
            return;
        }
        catch (Exception ex)
        {
            SimpleThreadPool.Log("Exception dispatching OAuth callback: " + ex);
        }
    }
}
