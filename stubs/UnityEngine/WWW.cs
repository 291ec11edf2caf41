// Stand-in for UnityEngine.WWW: real HTTP(S) requests through HttpClient on a worker, yieldable until isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
		{
			// Requests go straight to their host, or to the address UNITY_HOST_MAP gives for it; the URL,
			// Host header, TLS name and scheme stay those of the request.
			UseProxy = false,
			PooledConnectionLifetime = TimeSpan.Zero,
			ConnectCallback = Connect
		});

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] body = new byte[0];
		string failure;
		Encoding charset = Encoding.UTF8;

		public WWW(string url) : this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		/// <summary>A POST of postData with the given headers (a GET when postData is null).</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (var h in headers)
				{
					if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else
					{
						request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (request)
				using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
				{
					string name = response.Content.Headers.ContentType?.CharSet;
					if (!string.IsNullOrEmpty(name))
					{
						try { charset = Encoding.GetEncoding(name.Trim('"')); }
						catch (ArgumentException) { }
					}
					body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					if ((int)response.StatusCode >= 400)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (OperationCanceledException)
			{
				failure = "aborted";
			}
			catch (Exception e)
			{
				failure = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }

		/// <summary>Null while loading or on success; the status line or the failure otherwise.</summary>
		public string error { get { return done ? failure : null; } }

		public string text
		{
			get
			{
				if (!done) return "";
				using (var reader = new StreamReader(new MemoryStream(body), charset, true))
					return reader.ReadToEnd();
			}
		}

		public void Dispose()
		{
			cancel.Cancel();
		}

		// Unity's URL escaping: space is '+', and control, non-ASCII and these characters are %xx.
		const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s)
		{
			if (s == null) return null;
			var bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '+') bytes.Add((byte)' ');
				else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		// UNITY_HOST_MAP="host=127.0.0.1:port,host2=..." sends connections for a host to another address.
		static async ValueTask<Stream> Connect(SocketsHttpConnectionContext context, CancellationToken token)
		{
			string host = context.DnsEndPoint.Host;
			int port = context.DnsEndPoint.Port;
			string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "";
			foreach (string entry in map.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				int eq = entry.IndexOf('=');
				// The host map is read again for each new connection, entries are matched against
				// the host name ignoring case, the first match wins, and an entry with no '=' or
				// nothing before it is skipped.
				if (eq <= 0 || !string.Equals(entry.Substring(0, eq), host, StringComparison.OrdinalIgnoreCase))
					continue;
				string target = entry.Substring(eq + 1);
				// An address with no colon keeps the request's port. A port that is not an integer
				// makes int.Parse throw FormatException, which fails the request and ends up in
				// error.
				int colon = target.LastIndexOf(':');
				if (colon > 0)
				{
					port = int.Parse(target.Substring(colon + 1));
					target = target.Substring(0, colon);
				}
				host = target;
				break;
			}
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			try
			{
				await socket.ConnectAsync(host, port, token);
				return new NetworkStream(socket, true);
			}
			catch
			{
				socket.Dispose();
				throw;
			}
		}
	}
}
