// Stand-in for Amazon S3 object PUT (path-style, s3.amazonaws.com/bucket/key): stores each object's bytes, type and ACL.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Services
{
	public sealed class S3Server : Service
	{
		public sealed class S3Object
		{
			public string Bucket, Key, ContentType, Acl;
			public byte[] Data;
			public string Text { get { return Encoding.UTF8.GetString(Data); } }
		}

		/// <summary>Every PUT in arrival order (a later PUT of the same key is kept too).</summary>
		public readonly List<S3Object> Objects = new List<S3Object>();

		public override string Name { get { return "Amazon S3"; } }
		public override string[] Hosts { get { return new[] { "s3.amazonaws.com" }; } }

		public override Response Handle(Request r)
		{
			if (r.Method != "PUT") return null;
			Match m = Regex.Match(r.Path, "^/([^/]+)/(.+)$");
			if (!m.Success) return Response.Error(400, "Expected PUT /bucket/key");
			Objects.Add(new S3Object
			{
				Bucket = m.Groups[1].Value, Key = Uri.UnescapeDataString(m.Groups[2].Value), Data = r.Body,
				ContentType = r.Header("Content-Type"), Acl = r.Header("x-amz-acl")
			});
			// S3 answers a PUT with an empty body and the object's MD5 as ETag.
			Response ok = Response.Text(200, "");
			ok.Headers["ETag"] = "\"" + Convert.ToHexString(MD5.HashData(r.Body)).ToLowerInvariant() + "\"";
			return ok;
		}
	}
}
