// Stand-in for Google sign-in and Google Drive v2: authorize page, token (code and refresh grants), about, files list by query, and multipart upload (files and folders).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Services
{
	public sealed class GoogleDriveServer : Service
	{
		public const string FolderType = "application/vnd.google-apps.folder";

		public sealed class DriveFile
		{
			public string Id, Title, MimeType, Description, ParentId;
			/// <summary>Null for a folder.</summary>
			public byte[] Data;
			public bool Trashed;
		}

		public readonly List<DriveFile> Files = new List<DriveFile>();

		readonly Dictionary<string, string[]> codes = new Dictionary<string, string[]>();
		readonly HashSet<string> accessTokens = new HashSet<string>(), refreshTokens = new HashSet<string>();

		public override string Name { get { return "Google Drive"; } }
		public override string[] Hosts { get { return new[] { "accounts.google.com", "www.googleapis.com" }; } }
		public override string[] SignInUrls { get { return new[] { "https://accounts.google.com/o/oauth2/auth" }; } }

		public override string SignIn(string path, Dictionary<string, string> q)
		{
			if (!q.TryGetValue("response_type", out string type) || type != "code" || !q.TryGetValue("client_id", out string client) || !q.TryGetValue("redirect_uri", out string redirect))
				return null;
			string code = NewToken();
			codes[code] = new[] { client, redirect };
			// The state parameter is not passed back on the redirect, unlike Google, which returns
			// it when the request carried one.
			return redirect + "?code=" + code;
		}

		public override Response Handle(Request r)
		{
			if (r.Method == "POST" && r.Path == "/o/oauth2/token") return Token(r.Form);
			if (!r.Path.StartsWith("/drive/v2/") && !r.Path.StartsWith("/upload/drive/v2/")) return null;
			if (!accessTokens.Contains(r.Bearer ?? ""))
				return Response.Json(401, new JsonObject { ["error"] = new JsonObject { ["code"] = 401, ["message"] = "Invalid Credentials" } });
			if (r.Method == "GET" && r.Path == "/drive/v2/about")
				return Response.Json(200, new JsonObject
				{
					["kind"] = "drive#about", ["name"] = DisplayName, ["rootFolderId"] = "root",
					["user"] = new JsonObject { ["displayName"] = DisplayName, ["emailAddress"] = UserName + "@example.com" }
				});
			if (r.Method == "GET" && r.Path == "/drive/v2/files") return List(r.Query);
			if (r.Method == "POST" && r.Path == "/upload/drive/v2/files") return Upload(r);
			return Response.Error(404, "No such endpoint");
		}

		Response Token(Dictionary<string, string> p)
		{
			string grant = p.TryGetValue("grant_type", out string g) ? g : "";
			JsonObject reply = new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3600 };
			if (grant == "authorization_code" && p.TryGetValue("code", out string code) && codes.TryGetValue(code, out string[] issued)
				&& p.TryGetValue("client_id", out string client) && client == issued[0] && p.TryGetValue("redirect_uri", out string redirect) && redirect == issued[1])
			{
				codes.Remove(code);
				string refresh = NewToken();
				refreshTokens.Add(refresh);
				reply["refresh_token"] = refresh;
			}
			else if (!(grant == "refresh_token" && p.TryGetValue("refresh_token", out string refresh) && refreshTokens.Contains(refresh)))
				return Response.Json(400, new JsonObject { ["error"] = "invalid_grant" });
			string access = NewToken();
			accessTokens.Add(access);
			reply["access_token"] = access;
			return Response.Json(200, reply);
		}

		/// <summary>q: clauses "title = '…'", "mimeType = '…'", "'ID' in parents", "trashed = …" joined by "and".</summary>
		Response List(Dictionary<string, string> q)
		{
			IEnumerable<DriveFile> found = Files;
			try
			{
				if (q.TryGetValue("q", out string query))
					foreach (string clause in Regex.Split(query.Trim(), "\\s+and\\s+(?=(?:[^']*'[^']*')*[^']*$)"))
					{
						// Only these four clause forms joined by and are understood; contains, !=,
						// or and not, which Drive accepts, give 400 here.
						Func<DriveFile, bool> test = Clause(clause.Trim());
						found = found.Where(test).ToList();
					}
			}
			catch (FormatException e) { return Response.Error(400, e.Message); }
			// Results are cut at maxResults with no nextPageToken, so a client cannot page
			// further, unlike Drive, which returns a token for the next page.
			if (q.TryGetValue("maxResults", out string max) && int.TryParse(max, out int n)) found = found.Take(n);
			return Response.Json(200, new JsonObject { ["kind"] = "drive#fileList", ["items"] = new JsonArray(found.Select(Resource).ToArray()) });
		}

		static Func<DriveFile, bool> Clause(string c)
		{
			Match m;
			if ((m = Regex.Match(c, "^(title|mimeType)\\s*=\\s*'((?:[^'\\\\]|\\\\.)*)'$")).Success)
			{
				string value = m.Groups[2].Value.Replace("\\'", "'");
				return m.Groups[1].Value == "title" ? f => f.Title == value : f => f.MimeType == value;
			}
			if ((m = Regex.Match(c, "^'((?:[^'\\\\]|\\\\.)*)'\\s+in\\s+parents$")).Success)
				return f => f.ParentId == m.Groups[1].Value;
			if ((m = Regex.Match(c, "^trashed\\s*=\\s*(true|false)$")).Success)
				return f => f.Trashed == (m.Groups[1].Value == "true");
			throw new FormatException("Invalid query clause: " + c);
		}

		/// <summary>uploadType=multipart: a JSON metadata part (title, mimeType, parents, description), then the file's bytes unless it is a folder.</summary>
		Response Upload(Request r)
		{
			// Drive also accepts media and resumable uploads; both give 400 here.
			if (!r.Query.TryGetValue("uploadType", out string type) || type != "multipart") return Response.Error(400, "Only uploadType=multipart is served");
			List<Part> parts;
			try { parts = r.Parts(); }
			catch (FormatException e) { return Response.Error(400, e.Message); }
			JsonObject meta = null;
			try { meta = parts.Count > 0 && (parts[0].ContentType ?? "").StartsWith("application/json") ? JsonNode.Parse(parts[0].Data) as JsonObject : null; }
			catch (System.Text.Json.JsonException) { }
			if (meta == null || parts.Count > 2) return Response.Error(400, "Expected a JSON metadata part and at most one media part");
			DriveFile f = new DriveFile
			{
				Id = "f" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(), Title = meta["title"]?.ToString() ?? "Untitled",
				MimeType = meta["mimeType"]?.ToString() ?? parts.ElementAtOrDefault(1)?.ContentType ?? "application/octet-stream",
				Description = meta["description"]?.ToString(), ParentId = (meta["parents"] as JsonArray)?.FirstOrDefault()?["id"]?.ToString() ?? "root"
			};
			if (f.ParentId != "root" && !Files.Any(x => x.Id == f.ParentId && x.MimeType == FolderType))
				return Response.Json(404, new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["message"] = "File not found: " + f.ParentId } });
			if ((f.MimeType == FolderType) != (parts.Count == 1)) return Response.Error(400, "A folder has no media part, a file needs one");
			f.Data = parts.Count == 2 ? parts[1].Data : null;
			Files.Add(f);
			return Response.Json(200, Resource(f));
		}

		static JsonNode Resource(DriveFile f)
		{
			JsonObject o = new JsonObject
			{
				["kind"] = "drive#file", ["id"] = f.Id, ["title"] = f.Title, ["mimeType"] = f.MimeType, ["description"] = f.Description,
				["parents"] = new JsonArray(new JsonObject { ["id"] = f.ParentId, ["isRoot"] = f.ParentId == "root" }),
				["labels"] = new JsonObject { ["trashed"] = f.Trashed }
			};
			if (f.Data != null)
			{
				o["fileSize"] = f.Data.Length.ToString();
				o["md5Checksum"] = Convert.ToHexString(MD5.HashData(f.Data)).ToLowerInvariant();
			}
			return o;
		}
	}
}
