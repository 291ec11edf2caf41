// Stand-in for MakerBot Thingiverse: sign-in and token exchange, users/me, things, collections, file slots, the S3-style form upload and the finalize call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Services
{
	public sealed class MakerbotServer : Service
	{
		public sealed class Thing
		{
			public long Id;
			public string Name, Description, License, Category, IsPublic;
			public List<string> Tags = new List<string>();
			public List<ThingFile> Files = new List<ThingFile>();
		}

		public sealed class ThingFile
		{
			public long Id, ThingId;
			public string Name, Key, FinalizeUrl;
			/// <summary>Null until the form upload brought the bytes.</summary>
			public byte[] Data;
			public bool Finalized;
		}

		public sealed class Collection
		{
			public long Id;
			public string Name, Description;
			public List<long> ThingIds = new List<long>();
		}

		public readonly List<Thing> Things = new List<Thing>();
		public readonly List<Collection> Collections = new List<Collection>();
		public IEnumerable<ThingFile> Files { get { return Things.SelectMany(t => t.Files); } }

		readonly Dictionary<string, string> codes = new Dictionary<string, string>();
		readonly HashSet<string> tokens = new HashSet<string>();
		readonly byte[] policyKey = RandomNumberGenerator.GetBytes(20);
		long nextId = 1000;

		public override string Name { get { return "MakerBot Thingiverse"; } }
		public override string[] Hosts { get { return new[] { "www.thingiverse.com", "api.thingiverse.com" }; } }
		public override string[] SignInUrls { get { return new[] { "https://www.thingiverse.com/login/oauth/authorize" }; } }

		/// <summary>A collection of the signed-in user (the game files its things in the one named as its app).</summary>
		public Collection AddCollection(string name)
		{
			lock (this)
			{
				Collection c = new Collection { Id = nextId++, Name = name, Description = "" };
				Collections.Add(c);
				return c;
			}
		}

		public override string SignIn(string path, Dictionary<string, string> q)
		{
			if (!q.TryGetValue("client_id", out string client) || !q.TryGetValue("redirect_uri", out string redirect)) return null;
			string code = NewToken();
			codes[code] = client;
			return redirect + "?code=" + code;
		}

		public override Response Handle(Request r)
		{
			Dictionary<string, string> q = r.Query;
			if (r.Method == "POST" && r.Path == "/login/oauth/access_token")
			{
				Dictionary<string, string> p = r.Form;
				foreach (KeyValuePair<string, string> kv in q) p[kv.Key] = kv.Value;
				// client_secret is never read, unlike Thingiverse, which requires it with the code
				// and client_id.
				if (!p.TryGetValue("code", out string code) || !codes.TryGetValue(code, out string client) || !p.TryGetValue("client_id", out string id) || id != client)
					return Response.Error(400, "Invalid code or client_id");
				codes.Remove(code);
				string token = NewToken();
				tokens.Add(token);
				return Response.Json(200, new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer" });
			}
			if (r.Method == "POST" && r.Path == "/" && (r.Header("Content-Type") ?? "").StartsWith("multipart/form-data"))
				return Upload(r);
			if (!Regex.IsMatch(r.Path, "^/(users|things|collections|files)(/|$)")) return null;
			if (!tokens.Contains(q.TryGetValue("access_token", out string t) ? t : r.Bearer ?? ""))
				return Response.Error(401, "Unauthorized");
			Match m;
			if (r.Method == "GET" && r.Path == "/users/me")
			{
				// The user id is fixed at 1, and the first and last names come from splitting
				// DisplayName at its first space rather than from a stored profile.
				string[] names = DisplayName.Split(' ', 2);
				return Response.Json(200, new JsonObject
				{
					["id"] = 1, ["name"] = UserName, ["first_name"] = names[0], ["last_name"] = names.Length > 1 ? names[1] : "",
					["full_name"] = DisplayName, ["url"] = "https://" + r.Host + "/users/" + UserName
				});
			}
			if (r.Method == "GET" && (m = Regex.Match(r.Path, "^/users/([^/]+)/collections/?$")).Success)
			{
				// Only the signed-in user's collections are served and any other user name gives
				// 404, while Thingiverse lists other users' collections too.
				if (m.Groups[1].Value != UserName) return Response.Error(404, "No such user");
				JsonArray list = new JsonArray();
				foreach (Collection c in Collections)
					list.Add(new JsonObject { ["id"] = c.Id, ["name"] = c.Name, ["description"] = c.Description, ["count"] = c.ThingIds.Count });
				return Response.Json(200, list);
			}
			if (r.Method == "POST" && Regex.IsMatch(r.Path, "^/things/?$"))
				return CreateThing(r);
			if (r.Method == "POST" && (m = Regex.Match(r.Path, "^/things/(\\d+)/files/?$")).Success)
				return AddFile(r, long.Parse(m.Groups[1].Value));
			if (r.Method == "POST" && (m = Regex.Match(r.Path, "^/collections/(\\d+)/thing/(\\d+)/?$")).Success)
			{
				Collection c = Collections.FirstOrDefault(x => x.Id == long.Parse(m.Groups[1].Value));
				Thing thing = Things.FirstOrDefault(x => x.Id == long.Parse(m.Groups[2].Value));
				if (c == null || thing == null) return Response.Error(404, "No such collection or thing");
				if (!c.ThingIds.Contains(thing.Id)) c.ThingIds.Add(thing.Id);
				return Response.Json(200, new JsonObject { ["collection_id"] = c.Id, ["thing_id"] = thing.Id, ["count"] = c.ThingIds.Count });
			}
			if (r.Method == "POST" && (m = Regex.Match(r.Path, "^/files/(\\d+)/finalize/?$")).Success)
			{
				ThingFile f = Files.FirstOrDefault(x => x.Id == long.Parse(m.Groups[1].Value));
				if (f == null) return Response.Error(404, "No such file");
				if (f.Data == null) return Response.Error(400, "The file was not uploaded");
				f.Finalized = true;
				return Response.Json(200, new JsonObject { ["id"] = f.Id, ["name"] = f.Name, ["size"] = f.Data.Length, ["thing_id"] = f.ThingId });
			}
			return Response.Error(404, "No such endpoint");
		}

		Response CreateThing(Request r)
		{
			JsonObject o = r.Json() as JsonObject;
			string name = o?["name"] is JsonValue v && v.TryGetValue(out string s) ? s : null;
			if (string.IsNullOrWhiteSpace(name)) return Response.Error(400, "A thing needs a name");
			Thing thing = new Thing
			{
				Id = nextId++, Name = name, Description = o["description"]?.ToString() ?? "", License = o["license"]?.ToString() ?? "",
				Category = o["category"]?.ToString() ?? "", IsPublic = o["is_public"]?.ToString() ?? "1"
			};
			if (o["tags"] is JsonArray tags) thing.Tags.AddRange(tags.Select(x => x?.ToString()));
			Things.Add(thing);
			return Response.Json(200, new JsonObject
			{
				["id"] = thing.Id, ["name"] = thing.Name, ["url"] = "https://" + r.Host + "/things/" + thing.Id,
				["is_private"] = thing.IsPublic == "0" ? 1 : 0, ["license"] = thing.License, ["description"] = thing.Description
			});
		}

		/// <summary>A file slot: where to post the form (action) and the signed fields to post with the file.</summary>
		Response AddFile(Request r, long thingId)
		{
			Thing thing = Things.FirstOrDefault(x => x.Id == thingId);
			if (thing == null) return Response.Error(404, "No such thing");
			string name = (r.Json() as JsonObject)?["filename"]?.ToString();
			if (string.IsNullOrEmpty(name)) return Response.Error(400, "A file needs a filename");
			ThingFile f = new ThingFile { Id = nextId++, ThingId = thingId, Name = name };
			f.Key = "uploads/" + thingId + "/" + f.Id + "/" + name;
			f.FinalizeUrl = "https://" + r.Host + "/files/" + f.Id + "/finalize";
			thing.Files.Add(f);
			// The policy holds key and success_action_redirect as top-level fields with no
			// conditions list, unlike an S3 POST policy, which states them as conditions; only
			// this stub's Upload reads it.
			string policy = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject
			{
				["expiration"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["key"] = f.Key, ["success_action_redirect"] = f.FinalizeUrl
			}.ToJsonString()));
			JsonObject fields = new JsonObject
			{
				["AWSAccessKeyId"] = "standin", ["bucket"] = "things", ["key"] = f.Key, ["acl"] = "private",
				["success_action_redirect"] = f.FinalizeUrl, ["policy"] = policy, ["signature"] = Sign(policy),
				["Content-Type"] = "application/octet-stream", ["Content-Disposition"] = "attachment; filename=\"" + name + "\""
			};
			return Response.Json(200, new JsonObject { ["action"] = "https://" + r.Host + "/", ["fields"] = fields });
		}

		/// <summary>The storage side: a form whose signed policy names a slot's key, the file last; 303 to the slot's redirect.</summary>
		Response Upload(Request r)
		{
			List<Part> parts;
			try { parts = r.Parts(); }
			catch (FormatException e) { return Response.Error(400, e.Message); }
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Part p in parts.Where(p => p.FileName == null && p.Name != null)) fields[p.Name] = p.Text;
			Part file = parts.LastOrDefault();
			if (file == null || file.Name != "file" || file.FileName == null) return Response.Error(400, "The form must end with the file field");
			// Only policy, signature and key are checked; the acl, Content-Type and other posted
			// fields are not compared with the policy as S3 would.
			if (!fields.TryGetValue("policy", out string policy) || !fields.TryGetValue("signature", out string signature) || signature != Sign(policy))
				return Response.Error(403, "Policy signature does not match");
			JsonObject signed = JsonNode.Parse(Convert.FromBase64String(policy)) as JsonObject;
			ThingFile slot = Files.FirstOrDefault(x => x.Key == signed?["key"]?.ToString());
			if (slot == null || !fields.TryGetValue("key", out string key) || key != slot.Key) return Response.Error(403, "Key not allowed by the policy");
			if (DateTimeOffset.Parse(signed["expiration"].ToString()) < DateTimeOffset.UtcNow) return Response.Error(403, "Policy expired");
			slot.Data = file.Data;
			string etag = Convert.ToHexString(MD5.HashData(file.Data)).ToLowerInvariant();
			// The redirect goes to the slot's FinalizeUrl, not to the posted
			// success_action_redirect field, which S3 follows.
			return Response.Redirect(303, slot.FinalizeUrl + "?bucket=things&key=" + Uri.EscapeDataString(key) + "&etag=" + etag);
		}

		string Sign(string policy) { return Convert.ToBase64String(HMACSHA1.HashData(policyKey, Encoding.UTF8.GetBytes(policy))); }
	}
}
