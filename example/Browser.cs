using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// The system's web browser, as far as the game uses it: a page the game opens (a sign-in page) is
/// fetched and its redirects followed; a redirect to an address the browser cannot show (the app's
/// own URL scheme) is handed back to the app, as the operating system does. Host names are mapped
/// to other addresses the way UNITY_HOST_MAP maps them for the engine's WWW; pages elsewhere than on
/// this machine are only named, never fetched.
/// </summary>
public static class Browser {
	/// <summary>URLs for the app, delivered by the player on its own thread before the next frame.</summary>
	public static readonly ConcurrentQueue<string> ForApp = new ConcurrentQueue<string>();

	static readonly HttpClient client = new HttpClient(new SocketsHttpHandler {
		AllowAutoRedirect = false,
		UseProxy = false,
		ConnectCallback = async (context, token) => {
			Socket socket = new Socket(System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
			await socket.ConnectAsync(Mapped(context.DnsEndPoint.Host) ?? context.DnsEndPoint, token);
			return new NetworkStream(socket, true);
		},
	}) { Timeout = TimeSpan.FromSeconds(20) };

	/// <summary>The address UNITY_HOST_MAP ("host=address:port,...") gives for a host, or null.</summary>
	static DnsEndPoint Mapped(string host) {
		foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
			string[] hostAndAddress = entry.Split('=');
			if (hostAndAddress.Length == 2 && hostAndAddress[0].Trim() == host) {
				string[] address = hostAndAddress[1].Trim().Split(':');
				return new DnsEndPoint(address[0], int.Parse(address[1]));
			}
		}
		return null;
	}

	/// <summary>Only pages served on this machine are fetched: a host mapped by UNITY_HOST_MAP or
	/// named for a loopback address in /etc/hosts.</summary>
	static bool OnThisMachine(string host) {
		if (host == "localhost" || host.StartsWith("127.") || Mapped(host) != null) return true;
		try {
			foreach (string line in System.IO.File.ReadAllLines("/etc/hosts")) {
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length > 1 && w[0].StartsWith("127.") && Array.IndexOf(w, host, 1) > 0) return true;
			}
		} catch (System.IO.IOException) {
		}
		return false;
	}

	public static void Open(string url) {
		Console.WriteLine("Browser: " + url);
		if (!OnThisMachine(new Uri(url).Host)) return;
		Task.Run(async () => {
			try {
				for (int hops = 0; hops < 5 && url != null; hops++) {
					using (HttpResponseMessage response = await client.GetAsync(url)) {
						Uri location = response.Headers.Location;
						url = null;
						if ((int)response.StatusCode / 100 != 3 || location == null) break;
						if (location.Scheme == "http" || location.Scheme == "https") url = location.ToString();
						else ForApp.Enqueue(location.OriginalString);
					}
				}
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				Console.WriteLine("Browser: " + e.Message);
			}
		});
	}
}
