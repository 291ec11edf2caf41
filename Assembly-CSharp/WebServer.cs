using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;

using UnityEngine;

/// <summary>
/// Web Server: serves the site files loaded from resources and registered transmitters.
/// </summary>
public class WebServer : MonoBehaviour {
    //define:webserver
    //Application name for SystemLog identification
    public const string APPNAME = "Tinkerplay";
    public const string DISABLED_MSG = "<HTML><BODY><h1>Tinkerplay's Local Web Server Halted</h1>\n" +
        "<h3>Your mobile device's Tinkerplay Web Server is currently not running. Please start the Web server again by " +
        "touching the round green button on the 3D Printing bar.</h3></BODY></HTML>";

    /// <summary>
    /// Serves one fixed byte array. Pages with no extension or "html" get marker substitution;
    /// everything else is sent unchanged.
    /// </summary>
    [Serializable]
    public class FileTransmitter : Transmitter {
        byte[] data;

        public FileTransmitter(byte[] data) {
            this.data = data;
        }

        /// <summary>
        /// The map is static, so markers apply to every FileTransmitter. It is read on worker
        /// threads, hence the mutex.
        /// </summary>
        private static Dictionary<string, string> mapStrings = new Dictionary<string, string>();
        private static Mutex mapStringsLock = new Mutex();

        public override void Handle(Http request, string fileName) {
            //do some checking to see if this was a valid file extension request we support
            string[] splits = fileName.ToLower().Split(new char[] { '.' });
            string ext = null;
            if (splits.Length > 1) {
                ext = splits[splits.Length-1];
            }

            if (!string.IsNullOrEmpty(ext) && ext != "html")
            {
                request.SendMessage("HTTP/1.1 200 OK\r\nContent-Type: " + GetMimeType(ext) + "\r\nContent-Length: " + data.Length + "\r\nconnection: close\r\n\r\n", data);
            }
            else
            {
                //replace all entries ... html
                string s = Encoding.UTF8.GetString(data, 0, data.Length);

                mapStringsLock.WaitOne();
                // Markers are replaced in dictionary order, so a later marker can match text that
                // an earlier replacement inserted.
                foreach (string key in mapStrings.Keys) {
                    s = s.Replace(key, mapStrings[key]);
                }
                mapStringsLock.ReleaseMutex();

                byte[] replaced = Encoding.UTF8.GetBytes(s);

                // Content-Length is taken from the substituted bytes, because replacement changes
                // the length.
                request.SendMessage("HTTP/1.1 200 OK\r\nContent-Type: text/html" + "\r\nContent-Length: " + replaced.Length + "\r\nconnection: close\r\n\r\n", replaced);
            }
        }

        public static void SetSubstitution(string marker, string replacement) {
            mapStringsLock.WaitOne();
            mapStrings[marker] = replacement;
            mapStringsLock.ReleaseMutex();
        }
    }

    public string siteFiles = "SiteFiles";
    /// <summary>
    /// Keys are request paths with slashes trimmed from both ends. "" is the site root.
    /// </summary>
    private Dictionary<string, Transmitter> serverFiles = new Dictionary<string, Transmitter>();
    private Mutex serverFilesLock = new Mutex();

    //Local server private stuff
    protected SimplePool threadPool;
    protected WrapListenerSocket listener;
    private bool isDisabled = false;

    public void SetFile(string fileName, Transmitter handler) {
        serverFilesLock.WaitOne();
        serverFiles[fileName] = handler;
        serverFilesLock.ReleaseMutex();
    }

    public void RemoveFile(string fileName) {
        serverFilesLock.WaitOne();
        serverFiles.Remove(fileName);
        serverFilesLock.ReleaseMutex();
    }

    /// <summary>
    /// Keys are collected first because removing entries while enumerating Keys throws. One
    /// GCHack.Free() is queued for each removed entry.
    /// </summary>
    public void RemoveAllFilesMatching(Func<string, Transmitter, bool> pred) {
        List<string> toRemove = new List<string>();
        serverFilesLock.WaitOne();
        foreach (string key in serverFiles.Keys) {
            if (pred(key, serverFiles[key])) toRemove.Add(key);
        }
        foreach (string key in toRemove) {
            serverFiles.Remove(key);
            GCHack.Free();
        }
        serverFilesLock.ReleaseMutex();
    }

    public void Start() {
        TextAsset[] arr = Resources.LoadAll<TextAsset>(siteFiles);

        if (arr.Length == 0)
            UnityEngine.Debug.Log("Warning: no files found in web server resource folder: " + siteFiles);

        for (int i = 0; i < arr.Length; i++) {
            string fileName = arr[i].name;
            FileTransmitter ft = new FileTransmitter(arr[i].bytes);
            serverFiles[fileName] = ft;
            // index.html is also registered under "", so a request for "/" serves it.
            if (fileName.ToLower() == "index.html")
                serverFiles[string.Empty] = ft;
        }
    }

    /// <summary>
    /// Starts the server.
    /// </summary>
    /// <param name="prt">Port.</param>
    /// <param name="numWorkers">Number Workers.</param>
    public virtual bool StartServer(System.Object prt, int numWorkers) {
        // prt must box an int, or this cast throws InvalidCastException.
        int portNum = (int)prt;
        // This clears the disabled state even when the server is already running.
        this.isDisabled = false;

        if (this.listener == null) {
            UnityEngine.Debug.Log("No listener, starting Web Server on port " + portNum);
            string ip = NetUtils.LocalIPAddress();
            if (ip == null) {
                // If the user is not on wifi, we'll end up here.
                UnityEngine.Debug.Log("No network, not starting WebServer");
                return false;
            }
            try {
                if (this.listener != null)
                    this.listener.Close();
                // ListenerHandler is called once for each accepted connection.
                this.listener = new WrapListenerSocket(ip, portNum, this.ListenerHandler);
            }
            catch (Exception e) {
                SimpleThreadPool.Log("WebServer failed to bind or listen to port " + portNum + ": " + e);
                return false;
            }

            // start the worker threads for this webserver
            StartThreads(numWorkers);
        }

        return true;
    }

    /// <summary>
    /// A disabled server still counts as running; it answers every request with 503.
    /// </summary>
    public bool IsServerRunning() {
        return this.listener != null;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="WebServer"/> is disabled.
    /// </summary>
    /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
    public bool disabled {
        get {
            return isDisabled;
        }
        set {
            isDisabled = value;
        }
    }

    public void StopServer(bool waitForWorkers) {
        if (this.listener != null) {
            UnityEngine.Debug.Log("Shutting down webserver ...");

            // close the listener
            this.listener.Close();
            this.listener = null;

            // tell our threads to stop waiting for requests
            this.threadPool.StopThreads(waitForWorkers);

            // allow garbage collector to destroy thread pool
            this.threadPool = null;

            UnityEngine.Debug.Log("WebServer shutdown complete.");
        }
    }

    /// <summary>
    /// Starts all the threads.
    /// </summary>
    /// <param name="numWorkers">Number of worker threads.</param>
    protected void StartThreads(int numWorkers) {
        this.threadPool = new SimplePool(numWorkers);
        this.threadPool.Start(RequestHandler);
    }

    /// <summary>
    /// Listens for socket connections. Called upon connection request.
    /// </summary>
    /// <param name="s">
    /// The <see cref="System.Object"/> being the socket connected to the server that can be written to or read from.
    /// </param>
    protected void ListenerHandler(System.Object s) {
        TcpClient client = (TcpClient)s;
        if (client != null) {
            SimpleThreadPool.Log("Enqueueing request for worker");
            // The connection is wrapped and queued; a pool worker handles it in RequestHandler.
            this.threadPool.EnqueueTask(new Http(client, 20000));
        }
        else SimpleThreadPool.Log("Unexpected: no socket in ListenerHandler");
    }

    /// <summary>
    /// This method is called repeatedly by the worker threads. They wait for the enqueue event
    /// if no requests are pending.
    /// </summary>
    /// <param name="task">
    /// The <see cref="System.Object"/> being a certain task that has been enqueued.
    /// </param>
    protected virtual void RequestHandler(System.Object task) {
        Http request = (Http)task;
        try {

            byte[] messageBytes = null;

            //when the server is disabled, answer every request with the halted message
            if (isDisabled) {
                SimpleThreadPool.Log("WebServer: Server Halted.");

                messageBytes = Encoding.UTF8.GetBytes(DISABLED_MSG);

                request.SendMessage("HTTP/1.1 503 Server was halted by user" + "\r\n" +
                "Content-Type: text/html" + "\r\n" +
                "Content-Length: " + messageBytes.Length + "\r\n" +
                "connection: close" + "\r\n" +
                "\r\n", messageBytes);
            }
            else {
                //Read and parse the first line from the request
                string[] tokens = Http.ParseHeadline(request.ReadLine(), new[] { "GET" });
                request.ReadHeaders();

                // tokens[1] is the path. Slashes are trimmed so "/" becomes "". A query string
                // stays part of the key, so "/a.html?x=1" does not match "a.html".
                string url = tokens[1].Trim(new[] { '/', '\\' });

                Transmitter handler = null;
                // The lock covers only the lookup; the handler runs outside it.
                serverFilesLock.WaitOne();
                bool foundit = serverFiles.TryGetValue(url, out handler);
                serverFilesLock.ReleaseMutex();

                if (foundit) {
                    SimpleThreadPool.Log("Handling request for " + url);
                    handler.Handle(request, url);
                }
                else {
                    SimpleThreadPool.Log("WebServer File not found: " + url);
                    // The path is escaped before it is placed in the HTML.
                    messageBytes = Encoding.UTF8.GetBytes("<HTML><BODY><h1>File " + System.Security.SecurityElement.Escape(url) + " not found</h1>\n<h3>You might want to try reloading this page.</h3></BODY></HTML>");
                    request.SendMessage("HTTP/1.1 404 File not found\r\nContent-Type: text/html" + "\r\nContent-Length: " + messageBytes.Length + "\r\nconnection: close\r\n\r\n", messageBytes);
                }
            }

        }
        catch (Exception e) {
            SimpleThreadPool.Log("Exception processing request: " + e);
        }
        finally {
            // The connection is closed whether or not an exception was thrown above.
            try {
                request.Close();
            }
            catch (Exception e) {
                SimpleThreadPool.Log("Exception closing request: " + e);
            }
        }
    }

    /// <summary>
    /// Only html, txt and css map to text types; any other extension becomes "image/&lt;ext&gt;",
    /// e.g. "png" gives "image/png".
    /// </summary>
    public static string GetMimeType(string extension) {
        if (extension == "html" || extension == "txt" || extension == "css") return "text/" + extension;

        return "image/" + extension;
    }
    //enddefinition:webserver
}
