// Stand-in for the 3D Hubs API: model upload (base64 binary STL in JSON) and cart creation, both signed with an OAuth 1.0 HMAC-SHA1 header checked against the consumer secret; the cart URL it gives is served too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Services
{
	public sealed class Hubs3DServer : Service
	{
		/// <summary>The consumer the game signs as (its placeholder credentials unless a run sets others).</summary>
		public string ConsumerKey = "YOUR_CONSUMER_KEY", ConsumerSecret = "YOUR_CONSUMER_SECRET";

		public sealed class Model
		{
			public long Id;
			public string FileName;
			public byte[] Stl;
			public int Triangles;
		}

		public sealed class Cart
		{
			public string Id, Url;
			public List<long> ModelIds = new List<long>();
		}

		public readonly List<Model> Models = new List<Model>();
		public readonly List<Cart> Carts = new List<Cart>();
		/// <summary>Requests refused for their OAuth header, with the reason.</summary>
		public readonly List<string> Refused = new List<string>();

		readonly HashSet<string> nonces = new HashSet<string>();
		long nextId = 7000;

		public override string Name { get { return "3D Hubs"; } }
		public override string[] Hosts { get { return new[] { "www.3dhubs.com" }; } }

		public override Response Handle(Request r)
		{
			Match m;
			if (r.Method == "GET" && (m = Regex.Match(r.Path, "^/cart/([0-9a-f]+)$")).Success)
			{
				Cart cart = Carts.FirstOrDefault(c => c.Id == m.Groups[1].Value);
				if (cart == null) return Response.Error(404, "No such cart");
				StringBuilder html = new StringBuilder("<html><body><h1>Cart " + cart.Id + "</h1><ul>");
				foreach (long id in cart.ModelIds) html.Append("<li>" + WebUtility.HtmlEncode(Models.First(x => x.Id == id).FileName) + "</li>");
				return Response.Text(200, html.Append("</ul></body></html>").ToString(), "text/html; charset=utf-8");
			}
			if (r.Method != "POST" || (r.Path != "/api/v1/model" && r.Path != "/api/v1/cart")) return null;
			string refusal = CheckSignature(r);
			if (refusal != null)
			{
				Refused.Add(refusal);
				return Response.Error(401, refusal);
			}
			JsonObject o = r.Json() as JsonObject;
			if (o == null) return Response.Error(400, "The body must be a JSON object");
			if (r.Path == "/api/v1/model")
			{
				byte[] stl;
				try { stl = Convert.FromBase64String(o["file"]?.ToString() ?? ""); }
				catch (FormatException) { return Response.Error(400, "file is not base64"); }
				// Binary STL: an 80-byte header, the triangle count, 50 bytes per triangle.
				if (stl.Length < 84 || 84 + 50L * BitConverter.ToUInt32(stl, 80) != stl.Length) return Response.Error(400, "file is not a binary STL");
				Model model = new Model { Id = nextId++, FileName = o["fileName"]?.ToString(), Stl = stl, Triangles = (int)BitConverter.ToUInt32(stl, 80) };
				Models.Add(model);
				return Response.Json(200, new JsonObject { ["modelId"] = model.Id.ToString(), ["fileName"] = model.FileName });
			}
			Cart c = new Cart { Id = Service.NewToken().Substring(0, 12) };
			foreach (JsonNode item in o["items"] as JsonArray ?? new JsonArray())
			{
				if (!long.TryParse(item?["modelId"]?.ToString(), out long id) || !Models.Any(x => x.Id == id))
					return Response.Error(400, "Unknown model in cart: " + item?.ToJsonString());
				c.ModelIds.Add(id);
			}
			if (c.ModelIds.Count == 0) return Response.Error(400, "A cart needs items");
			c.Url = "https://" + r.Header("Host") + "/cart/" + c.Id;
			Carts.Add(c);
			return Response.Json(200, new JsonObject { ["cartId"] = c.Id, ["url"] = c.Url });
		}

		/// <summary>Null when the OAuth 1.0 header (RFC 5849, HMAC-SHA1, no token) is good; the reason otherwise.</summary>
		string CheckSignature(Request r)
		{
			string header = r.Header("Authorization");
			if (header == null || !header.StartsWith("OAuth ")) return "No OAuth authorization header";
			Dictionary<string, string> p = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(header.Substring(6), "([\\w]+)=\"([^\"]*)\""))
				p[Uri.UnescapeDataString(m.Groups[1].Value)] = Uri.UnescapeDataString(m.Groups[2].Value);
			if (p.GetValueOrDefault("oauth_consumer_key") != ConsumerKey) return "Unknown consumer key";
			if (p.GetValueOrDefault("oauth_signature_method") != "HMAC-SHA1") return "Signature method must be HMAC-SHA1";
			if (p.TryGetValue("oauth_version", out string version) && version != "1.0") return "OAuth version must be 1.0";
			if (!long.TryParse(p.GetValueOrDefault("oauth_timestamp"), out long stamp) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - stamp) > 300)
				return "Timestamp missing or too far from now";
			// Any nonce seen before is refused whatever its timestamp, which is stricter than RFC
			// 5849, where uniqueness is needed only for the same timestamp and credentials; a
			// nonce is recorded only after its signature matched.
			if (!p.TryGetValue("oauth_nonce", out string nonce) || nonces.Contains(nonce)) return "Nonce missing or used before";
			if (!p.TryGetValue("oauth_signature", out string signature)) return "No signature";
			IEnumerable<string> pairs = p.Where(kv => kv.Key != "oauth_signature" && kv.Key != "realm").Concat(r.Query)
				.Select(kv => (k: HttpServer.Encode(kv.Key), v: HttpServer.Encode(kv.Value)))
				.OrderBy(kv => kv.k, StringComparer.Ordinal).ThenBy(kv => kv.v, StringComparer.Ordinal).Select(kv => kv.k + "=" + kv.v);
			string scheme = r.Tls ? "https" : "http", authority = (r.Header("Host") ?? "").ToLowerInvariant();
			if (authority.EndsWith(r.Tls ? ":443" : ":80")) authority = authority.Substring(0, authority.LastIndexOf(':'));
			string baseString = r.Method + "&" + HttpServer.Encode(scheme + "://" + authority + r.Path) + "&" + HttpServer.Encode(string.Join("&", pairs));
			byte[] key = Encoding.ASCII.GetBytes(HttpServer.Encode(ConsumerSecret) + "&");
			string expected = Convert.ToBase64String(HMACSHA1.HashData(key, Encoding.ASCII.GetBytes(baseString)));
			if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(signature))) return "Signature does not match";
			nonces.Add(nonce);
			return null;
		}
	}
}
