// Stand-in for the services' sign-in pages as the user's browser meets them: takes the authorize URL the game opens, lets the service make a code or token (the user always consents), and follows the redirect back to the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Services
{
	public sealed class SignIn
	{
		readonly Service[] services;

		/// <summary>
		/// Hands a redirect to the app's own URL (Dropbox, Autodesk) to the app, as the OS does; the
		/// player or test sets it (e.g. to UnityEngine.Application.OpenURL). Called on the thread
		/// that called Open. Unset: the redirect is only recorded and printed.
		/// </summary>
		public Action<string> OpenInApp;

		/// <summary>Every redirect made, in order.</summary>
		public readonly List<string> Redirects = new List<string>();

		public SignIn(Service[] services) { this.services = services; }

		/// <summary>The sign-in page URLs, as prefixes to register for the URLs the game opens.</summary>
		public IEnumerable<string> Prefixes { get { return services.SelectMany(s => s.SignInUrls); } }

		/// <summary>
		/// Signs in at a sign-in URL (matched by its path, whatever its host) and delivers the
		/// redirect: an http one (the game's local OAuth port) is requested as a browser would, any
		/// other is given to OpenInApp. Returns the redirect, or null for a URL it does not serve.
		/// </summary>
		public string Open(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return null;
			int q = url.IndexOf('?');
			Dictionary<string, string> query = HttpServer.DecodeForm(q < 0 ? "" : url.Substring(q + 1));
			foreach (Service s in services)
				foreach (string page in s.SignInUrls)
				{
					if (new Uri(page).AbsolutePath != uri.AbsolutePath) continue;
					string location;
					lock (s) location = s.SignIn(uri.AbsolutePath, query);
					HttpServer.Log?.Invoke("Sign-in at " + s.Name + " redirects to " + (location ?? "(refused: bad request)"));
					if (location == null) return null;
					lock (Redirects) Redirects.Add(location);
					if (location.StartsWith("http://")) Follow(new Uri(location));
					else OpenInApp?.Invoke(location);
					return location;
				}
			return null;
		}

		static void Follow(Uri to)
		{
			try
			{
				using (TcpClient client = new TcpClient { ReceiveTimeout = 10000, SendTimeout = 10000 })
				{
					client.Connect(to.Host, to.Port);
					NetworkStream s = client.GetStream();
					byte[] request = Encoding.ASCII.GetBytes("GET " + to.PathAndQuery + " HTTP/1.1\r\nHost: " + to.Authority + "\r\nConnection: close\r\n\r\n");
					s.Write(request, 0, request.Length);
					s.CopyTo(System.IO.Stream.Null);
				}
			}
			catch (Exception e) when (e is SocketException || e is System.IO.IOException)
			{
				HttpServer.Log?.Invoke("Sign-in redirect to " + to + " ended: " + e.Message);
			}
		}
	}
}
