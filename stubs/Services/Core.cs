// Stand-in server core for the game's outside web services: a small HTTP/1.1 server on loopback (plain or TLS), request parsing (Content-Length and chunked bodies), multipart, form-urlencoded and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace Services
{
	/// <summary>One request as it arrived: line, headers (names case-insensitive) and body.</summary>
	public sealed class Request
	{
		public string Method, Target, Path, RawQuery = "", Version;
		public bool Tls;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = Array.Empty<byte>();

		public string Header(string name) { return Headers.TryGetValue(name, out string v) ? v : null; }

		/// <summary>The Host header without its port, in lower case.</summary>
		public string Host
		{
			get
			{
				string h = Header("Host") ?? "";
				int colon = h.LastIndexOf(':');
				return (colon > 0 ? h.Substring(0, colon) : h).ToLowerInvariant();
			}
		}

		public Dictionary<string, string> Query { get { return HttpServer.DecodeForm(RawQuery); } }
		public string Text { get { return Encoding.UTF8.GetString(Body); } }
		public Dictionary<string, string> Form { get { return HttpServer.DecodeForm(Text); } }

		public string Bearer
		{
			get
			{
				string a = Header("Authorization");
				return a != null && a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? a.Substring(7).Trim() : null;
			}
		}

		/// <summary>The body as JSON, or null when it is not valid JSON.</summary>
		public JsonNode Json()
		{
			try { return JsonNode.Parse(Body); }
			catch (JsonException) { return null; }
		}

		/// <summary>The multipart body's parts; FormatException when the body is not well-formed multipart.</summary>
		public List<Part> Parts() { return HttpServer.ParseMultipart(Header("Content-Type"), Body); }
	}

	/// <summary>One part of a multipart body.</summary>
	public sealed class Part
	{
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string Name, FileName, ContentType;
		public byte[] Data;
		public string Text { get { return Encoding.UTF8.GetString(Data); } }
	}

	public sealed class Response
	{
		public int Status = 200;
		public string ContentType = "application/json";
		public byte[] Body = Array.Empty<byte>();
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Response Json(int status, object value)
		{
			return new Response { Status = status, Body = JsonSerializer.SerializeToUtf8Bytes(value) };
		}

		public static Response Text(int status, string text, string type = "text/plain; charset=utf-8")
		{
			return new Response { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };
		}

		public static Response Error(int status, string message)
		{
			return Json(status, new JsonObject { ["error"] = message });
		}

		public static Response Redirect(int status, string location)
		{
			Response r = Text(status, "");
			r.Headers["Location"] = location;
			return r;
		}
	}

	/// <summary>
	/// HTTP/1.1 on 127.0.0.1, over TLS when a certificate is given. Connections stay open for the
	/// next request unless the client asks to close or the answer has no body (the game's client
	/// reads a body without length until the connection ends).
	/// </summary>
	public sealed class HttpServer : IDisposable
	{
		/// <summary>Where a line per request goes; null for none.</summary>
		public static Action<string> Log = Console.WriteLine;

		readonly TcpListener listener;
		readonly X509Certificate2 certificate;
		readonly Func<Request, Response> handler;

		public int Port { get; }
		public bool Tls { get { return certificate != null; } }

		public HttpServer(int port, X509Certificate2 certificate, Func<Request, Response> handler)
		{
			this.certificate = certificate;
			this.handler = handler;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true, Name = "Services " + Port }.Start();
		}

		public void Dispose() { listener.Stop(); }

		void Accept()
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			Stream stream = client.GetStream();
			try
			{
				if (certificate != null)
				{
					SslStream ssl = new SslStream(stream, false);
					ssl.AuthenticateAsServer(certificate);
					stream = ssl;
				}
				Stream input = new BufferedStream(stream);
				while (true)
				{
					Request request;
					try { request = Read(input, stream); }
					catch (FormatException e)
					{
						Write(stream, Response.Error(400, e.Message), true);
						break;
					}
					if (request == null) break;
					request.Tls = Tls;
					Response response;
					try { response = handler(request) ?? Response.Error(404, "No such endpoint: " + request.Method + " " + request.Path); }
					catch (Exception e) { response = Response.Error(500, e.Message); }
					Log?.Invoke((Tls ? "https://" : "http://") + request.Header("Host") + " " + request.Method + " " + request.Path + " -> " + response.Status);
					bool close = string.Equals(request.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase)
						|| request.Version == "HTTP/1.0" || response.Body.Length == 0;
					Write(stream, response, close);
					if (close) break;
				}
				if (stream is SslStream s) s.ShutdownAsync().Wait(1000);
			}
			catch (Exception)
			{
				// A connection the client dropped or a handshake it refused ends that connection only.
			}
			finally
			{
				stream.Dispose();
				client.Dispose();
			}
		}

		/// <summary>Null at the end of the stream before a request starts.</summary>
		static Request Read(Stream input, Stream output)
		{
			string line = ReadLine(input);
			while (line != null && line.Length == 0) line = ReadLine(input);
			if (line == null) return null;
			int first = line.IndexOf(' '), last = line.LastIndexOf(' ');
			if (first <= 0 || last <= first || !line.Substring(last + 1).StartsWith("HTTP/1."))
				throw new FormatException("Malformed request line: " + line);
			Request r = new Request { Method = line.Substring(0, first), Target = line.Substring(first + 1, last - first - 1), Version = line.Substring(last + 1) };
			int q = r.Target.IndexOf('?');
			r.Path = q < 0 ? r.Target : r.Target.Substring(0, q);
			if (q >= 0) r.RawQuery = r.Target.Substring(q + 1);
			string name = null;
			while ((line = ReadLine(input)) != null && line.Length > 0)
			{
				if ((line[0] == ' ' || line[0] == '\t') && name != null) { r.Headers[name] += " " + line.Trim(); continue; }
				int colon = line.IndexOf(':');
				if (colon <= 0) throw new FormatException("Malformed header line: " + line);
				name = line.Substring(0, colon).Trim();
				r.Headers[name] = line.Substring(colon + 1).Trim();
			}
			if (line == null) throw new FormatException("Request ended inside its headers");
			if (string.Equals(r.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
			{
				byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				output.Write(cont, 0, cont.Length);
				output.Flush();
			}
			if (string.Equals(r.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
			{
				MemoryStream body = new MemoryStream();
				while (true)
				{
					string size = ReadLine(input) ?? throw new FormatException("Chunked body ended early");
					int n = Convert.ToInt32(size.Split(';')[0].Trim(), 16);
					if (n == 0) break;
					byte[] chunk = new byte[n];
					input.ReadExactly(chunk, 0, n);
					body.Write(chunk, 0, n);
					ReadLine(input);
				}
				while (!string.IsNullOrEmpty(ReadLine(input))) { }
				r.Body = body.ToArray();
			}
			else if (r.Header("Content-Length") != null)
			{
				if (!int.TryParse(r.Header("Content-Length"), out int length) || length < 0)
					throw new FormatException("Bad Content-Length: " + r.Header("Content-Length"));
				r.Body = new byte[length];
				input.ReadExactly(r.Body, 0, length);
			}
			return r;
		}

		static string ReadLine(Stream s)
		{
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = s.ReadByte()) != -1)
			{
				if (c == '\n') return sb.ToString().TrimEnd('\r');
				sb.Append((char)c);
				if (sb.Length > 65536) throw new FormatException("Line too long");
			}
			return sb.Length == 0 ? null : throw new FormatException("Stream ended inside a line");
		}

		static void Write(Stream output, Response r, bool close)
		{
			string reason = Regex.Replace(((HttpStatusCode)r.Status).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
			StringBuilder head = new StringBuilder("HTTP/1.1 " + r.Status + " " + reason + "\r\n");
			head.Append("Content-Type: " + r.ContentType + "\r\nContent-Length: " + r.Body.Length + "\r\n");
			foreach (KeyValuePair<string, string> h in r.Headers) head.Append(h.Key + ": " + h.Value + "\r\n");
			if (close) head.Append("Connection: close\r\n");
			head.Append("\r\n");
			byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
			output.Write(bytes, 0, bytes.Length);
			output.Write(r.Body, 0, r.Body.Length);
			output.Flush();
		}

		/// <summary>name=value pairs split by '&amp;', '+' and %xx decoded; the last of a repeated name wins.</summary>
		public static Dictionary<string, string> DecodeForm(string s)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (string pair in (s ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				d[Unescape(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
			}
			return d;
		}

		public static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

		/// <summary>RFC 3986 percent-encoding (A-Z a-z 0-9 - . _ ~ kept), as OAuth 1.0 signs.</summary>
		public static string Encode(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
			{
				char c = (char)b;
				if (char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.' || c == '_' || c == '~') sb.Append(c);
				else sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Splits a multipart body (form-data, related, ...) by the boundary of its Content-Type,
		/// quoted or not; each part keeps its headers, name, file name, type and bytes.
		/// </summary>
		public static List<Part> ParseMultipart(string contentType, byte[] body)
		{
			Match bm = Regex.Match(contentType ?? "", "boundary=(?:\"([^\"]+)\"|([^;\\s]+))", RegexOptions.IgnoreCase);
			if (contentType == null || !contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) || !bm.Success)
				throw new FormatException("Not a multipart body with a boundary: " + contentType);
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + (bm.Groups[1].Success ? bm.Groups[1].Value : bm.Groups[2].Value));
			ReadOnlySpan<byte> span = body;
			// The first delimiter may start the body without its CRLF.
			int pos = delimiter.Length - 2;
			if (!span.StartsWith(delimiter.AsSpan(2)))
			{
				pos = span.IndexOf(delimiter);
				if (pos < 0) throw new FormatException("Multipart body has no boundary");
				pos += delimiter.Length;
			}
			List<Part> parts = new List<Part>();
			while (true)
			{
				if (span.Slice(pos).StartsWith("--"u8)) return parts;
				if (!span.Slice(pos).StartsWith("\r\n"u8)) throw new FormatException("Malformed multipart boundary line");
				pos += 2;
				int headEnd = span.Slice(pos).IndexOf("\r\n\r\n"u8);
				if (headEnd < 0) throw new FormatException("Multipart part without a header end");
				Part part = new Part();
				foreach (string line in Encoding.UTF8.GetString(body, pos, headEnd).Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
				{
					int colon = line.IndexOf(':');
					if (colon <= 0) throw new FormatException("Malformed part header: " + line);
					part.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}
				string disposition = part.Headers.TryGetValue("Content-Disposition", out string cd) ? cd : "";
				Match name = Regex.Match(disposition, "(?:^|;)\\s*name=\"([^\"]*)\"");
				Match file = Regex.Match(disposition, "(?:^|;)\\s*filename=\"([^\"]*)\"");
				part.Name = name.Success ? name.Groups[1].Value : null;
				part.FileName = file.Success ? file.Groups[1].Value : null;
				part.ContentType = part.Headers.TryGetValue("Content-Type", out string ct) ? ct : null;
				pos += headEnd + 4;
				int end = span.Slice(pos).IndexOf(delimiter);
				if (end < 0) throw new FormatException("Multipart body is not closed by its boundary");
				part.Data = span.Slice(pos, end).ToArray();
				parts.Add(part);
				pos += end + delimiter.Length;
			}
		}
	}

	/// <summary>What every service stand-in shares: its host names, its sign-in pages and new ids.</summary>
	public abstract class Service
	{
		/// <summary>The account the stand-in signs in; every token it gives is this user's.</summary>
		public string UserName = "player", DisplayName = "Sam Parker";

		public abstract string Name { get; }
		/// <summary>The real host names it answers for.</summary>
		public abstract string[] Hosts { get; }
		/// <summary>Sign-in (authorize) pages, as https URLs; GET on their path answers with a redirect.</summary>
		public virtual string[] SignInUrls { get { return Array.Empty<string>(); } }

		/// <summary>The redirect a sign-in page gives for these parameters (a code or token it made), or null for a bad request.</summary>
		public virtual string SignIn(string path, Dictionary<string, string> query) { return null; }

		/// <summary>The answer, or null when the request is for none of its endpoints.</summary>
		public abstract Response Handle(Request request);

		public static string NewToken() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(); }

		internal Response Serve(Request r)
		{
			if (r.Method == "GET")
				foreach (string url in SignInUrls)
					if (new Uri(url).AbsolutePath == r.Path)
					{
						string location = SignIn(r.Path, r.Query);
						return location == null ? Response.Error(400, "Bad sign-in request") : Response.Redirect(302, location);
					}
			return Handle(r);
		}
	}
}
