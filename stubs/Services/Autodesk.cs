// Stand-in for Autodesk 123D (login page, token-key login, session) and Spark (authorize, access and refresh tokens), and their shared API: members, upload server, assets, file upload, previews and thumbnails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Services
{
	/// <summary>
	/// SignIn skips any sign-in page, and Spark's branch accepts any client_id. An OAuth 2.0
	/// authorization server would check the client and have the user sign in before it redirects
	/// with a code.
	/// </summary>
	public sealed class AutodeskServer : Service
	{
		public sealed class Asset
		{
			public long Id;
			public string Title, Description, Tags, Publish, MediaTypeId, Software;
			public List<long> PreviewFileIds = new List<long>();
			public JsonArray Thumbnails = new JsonArray();
		}

		public sealed class AssetFile
		{
			public long Id;
			public string Name, ContentType, Software;
			public byte[] Data;
		}

		public readonly List<Asset> Assets = new List<Asset>();
		public readonly List<AssetFile> Files = new List<AssetFile>();

		readonly Dictionary<string, string> tokenKeys = new Dictionary<string, string>(), sessions = new Dictionary<string, string>(), sparkCodes = new Dictionary<string, string>();
		readonly HashSet<string> sparkAccess = new HashSet<string>(), sparkRefresh = new HashSet<string>();
		long nextId = 5000;

		public override string Name { get { return "Autodesk 123D/Spark"; } }
		public override string[] Hosts { get { return new[] { "www.123dapp.com", "api.123dapp.com", "api.spark.autodesk.com" }; } }
		public override string[] SignInUrls { get { return new[] { "https://www.123dapp.com/login/authorize", "https://api.spark.autodesk.com/api/v1/oauth/authorize" }; } }

		/// <summary>123D answers with a token key for its afc code; Spark with a code.</summary>
		public override string SignIn(string path, Dictionary<string, string> q)
		{
			if (!q.TryGetValue("redirect_uri", out string redirect)) return null;
			string key = NewToken();
			if (path == "/login/authorize")
			{
				if (!q.TryGetValue("afc", out string afc)) return null;
				tokenKeys[key] = afc;
				return redirect + "?tokenkey=" + key;
			}
			if (!q.ContainsKey("client_id")) return null;
			sparkCodes[key] = redirect;
			return redirect + "?code=" + key;
		}

		public override Response Handle(Request r)
		{
			if (!r.Path.StartsWith("/api/v1/")) return null;
			if (!r.Tls) return Response.Json(403, new JsonObject { ["message"] = "HTTPS required" });
			string path = r.Path.Substring(7).TrimEnd('/');
			Dictionary<string, string> q = r.Query;
			if (r.Method == "GET" && path == "/login/authenticatetoken")
			{
				if (!q.TryGetValue("token_key", out string key) || !tokenKeys.TryGetValue(key, out string afc) || !q.TryGetValue("afc", out string given) || given != afc)
					return Response.Json(401, new JsonObject { ["message"] = "Invalid token key" });
				tokenKeys.Remove(key);
				string session = NewToken();
				sessions[session] = afc;
				return Response.Json(200, new JsonObject { ["session"] = session, ["member_id"] = 1 });
			}
			if (r.Method == "POST" && (path == "/oauth/accesstoken" || path == "/oauth/refreshtoken"))
				return SparkToken(r, path);
			string sessionKey = r.Header("X-Session") ?? "";
			bool signedIn = sessions.TryGetValue(sessionKey, out string sessionAfc) ? sessionAfc == r.Header("X-AFC") : sparkAccess.Contains(r.Bearer ?? "");
			if (!signedIn) return Response.Json(401, new JsonObject { ["message"] = "Authentication required" });
			Match m;
			if (r.Method == "GET" && path == "/members")
				return Response.Json(200, new JsonObject { ["member"] = new JsonObject { ["member_id"] = 1, ["screen_name"] = UserName, ["name"] = DisplayName } });
			if (r.Method == "GET" && path == "/server/upload")
				return Response.Json(200, new JsonObject { ["server"] = r.Host });
			if (r.Method == "POST" && path == "/assets")
			{
				if (!q.TryGetValue("title", out string title) || title.Length == 0) return Response.Json(400, new JsonObject { ["message"] = "An asset needs a title" });
				Asset a = new Asset
				{
					Id = nextId++, Title = title, Description = q.GetValueOrDefault("description"), Tags = q.GetValueOrDefault("tags"),
					Publish = q.GetValueOrDefault("publish"), MediaTypeId = q.GetValueOrDefault("media_type_id"), Software = q.GetValueOrDefault("software")
				};
				Assets.Add(a);
				return Response.Json(201, new JsonObject { ["asset_id"] = a.Id, ["title"] = a.Title });
			}
			if (r.Method == "POST" && path == "/files/upload")
			{
				List<Part> parts;
				try { parts = r.Parts(); }
				catch (FormatException e) { return Response.Json(400, new JsonObject { ["message"] = e.Message }); }
				Part file = parts.FirstOrDefault(p => p.Name == "file" && p.FileName != null);
				if (file == null) return Response.Json(400, new JsonObject { ["message"] = "No file part" });
				AssetFile f = new AssetFile
				{
					Id = nextId++, Name = file.FileName, ContentType = file.ContentType, Data = file.Data,
					Software = parts.FirstOrDefault(p => p.Name == "software")?.Text
				};
				Files.Add(f);
				return Response.Json(200, new JsonObject { ["files"] = new JsonArray(new JsonObject { ["file_id"] = f.Id, ["name"] = f.Name, ["size"] = f.Data.Length }) });
			}
			if (r.Method == "POST" && (m = Regex.Match(path, "^/assets/(\\d+)/(previews|thumbnails)$")).Success)
			{
				Asset a = Assets.FirstOrDefault(x => x.Id == long.Parse(m.Groups[1].Value));
				if (a == null) return Response.Json(404, new JsonObject { ["message"] = "No such asset" });
				if (m.Groups[2].Value == "previews")
				{
					List<long> ids = new List<long>();
					foreach (string id in q.GetValueOrDefault("file_ids", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
						if (long.TryParse(id, out long n) && Files.Any(f => f.Id == n)) ids.Add(n);
						else return Response.Json(400, new JsonObject { ["message"] = "No such file: " + id });
					if (ids.Count == 0) return Response.Json(400, new JsonObject { ["message"] = "No file_ids" });
					a.PreviewFileIds.AddRange(ids);
					return Response.Json(201, new JsonObject { ["asset_id"] = a.Id, ["file_ids"] = new JsonArray(ids.Select(i => (JsonNode)i).ToArray()) });
				}
				JsonArray thumbs = null;
				try { thumbs = JsonNode.Parse(q.GetValueOrDefault("thumbnails", "")) as JsonArray; }
				catch (System.Text.Json.JsonException) { }
				if (thumbs == null || thumbs.Count == 0 || thumbs.Any(t => !(t?["id"] is JsonValue v && v.TryGetValue(out long id) && Files.Any(f => f.Id == id))))
					return Response.Json(400, new JsonObject { ["message"] = "thumbnails must list uploaded file ids" });
				foreach (JsonNode t in thumbs) a.Thumbnails.Add(t.DeepClone());
				return Response.Json(201, new JsonObject { ["asset_id"] = a.Id, ["thumbnails"] = thumbs.Count });
			}
			return Response.Json(404, new JsonObject { ["message"] = "No such endpoint" });
		}

		/// <summary>Spark: a sign-in code (Basic client authorization) or a refresh token for a new pair of tokens.</summary>
		Response SparkToken(Request r, string path)
		{
			Dictionary<string, string> p = r.Form;
			if (path == "/oauth/accesstoken")
			{
				// Only the Basic scheme is checked here, and the client credentials after it are
				// ignored. An OAuth 2.0 token endpoint authenticates the client before it
				// exchanges a code.
				if (!(r.Header("Authorization") ?? "").StartsWith("Basic ") || !p.TryGetValue("code", out string code) || !sparkCodes.Remove(code))
					return Response.Json(400, new JsonObject { ["fault"] = new JsonObject { ["faultstring"] = "Invalid code or client" } });
			}
			else if (!p.TryGetValue("refresh_token", out string refresh) || !sparkRefresh.Remove(refresh))
				return Response.Json(400, new JsonObject { ["Error"] = "Invalid Refresh Token" });
			string access = NewToken(), next = NewToken();
			sparkAccess.Add(access);
			sparkRefresh.Add(next);
			// This stub never removes an access token, so it stays accepted until the process
			// ends. Under OAuth 2.0, expires_in gives the seconds after which the service stops
			// honouring it.
			return Response.Json(200, new JsonObject { ["access_token"] = access, ["refresh_token"] = next, ["expires_in"] = 3599 });
		}
	}
}
