// Stand-in for Dropbox API v1: the token-flow sign-in page (token in the redirect fragment), account/info and files_put.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Services
{
	public sealed class DropboxServer : Service
	{
		public long Uid = 1;

		/// <summary>Stored files by path in the app folder ("/Creation/plate.zip"); paths compare without case, as Dropbox's do.</summary>
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		readonly HashSet<string> tokens = new HashSet<string>();

		public override string Name { get { return "Dropbox"; } }
		public override string[] Hosts { get { return new[] { "www.dropbox.com", "api.dropbox.com", "api-content.dropbox.com" }; } }
		public override string[] SignInUrls { get { return new[] { "https://www.dropbox.com/1/oauth2/authorize" }; } }

		public override string SignIn(string path, Dictionary<string, string> q)
		{
			if (!q.TryGetValue("response_type", out string type) || type != "token" || !q.ContainsKey("client_id") || !q.TryGetValue("redirect_uri", out string redirect))
				return null;
			string token = NewToken();
			tokens.Add(token);
			// A state query value is not echoed in the fragment, unlike the OAuth 2 token flow,
			// which returns it when one was sent.
			return redirect + "#access_token=" + token + "&token_type=bearer&uid=" + Uid;
		}

		public override Response Handle(Request r)
		{
			if (!r.Path.StartsWith("/1/")) return null;
			if (!tokens.Contains(r.Bearer ?? "")) return Response.Error(401, "The given OAuth 2 access token doesn't exist or has expired.");
			Match m;
			if (r.Method == "GET" && r.Path == "/1/account/info")
			{
				long used = Files.Values.Sum(b => (long)b.Length);
				return Response.Json(200, new JsonObject
				{
					["uid"] = Uid, ["display_name"] = DisplayName, ["email"] = UserName + "@example.com", ["country"] = "US",
					["quota_info"] = new JsonObject { ["quota"] = 2147483648L, ["normal"] = used, ["shared"] = 0 }
				});
			}
			if ((r.Method == "PUT" || r.Method == "POST") && (m = Regex.Match(r.Path, "^/1/files_put/(auto|dropbox|sandbox)/(.+)$")).Success)
			{
				string path = "/" + string.Join("/", m.Groups[2].Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString));
				// An existing file at the path is always replaced; the overwrite and parent_rev
				// query values that Dropbox honours are ignored here.
				Files[path] = r.Body;
				return Response.Json(200, new JsonObject
				{
					["size"] = r.Body.Length + " bytes", ["bytes"] = r.Body.Length, ["path"] = path, ["is_dir"] = false,
					["rev"] = NewToken().Substring(0, 10), ["modified"] = DateTime.UtcNow.ToString("r"), ["root"] = "app_folder",
					["mime_type"] = r.Header("Content-Type") ?? "application/octet-stream"
				});
			}
			return Response.Error(404, "No such endpoint");
		}
	}
}
