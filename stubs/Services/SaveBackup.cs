// Stand-in for the save-backup URL: takes form uploads (multipart/form-data) and keeps each uploaded file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Services
{
	public sealed class SaveBackupServer : Service
	{
		/// <summary>The URL path uploads go to.</summary>
		public string UploadPath = "/backup";

		public sealed class Upload
		{
			public string Field, FileName, ContentType;
			public byte[] Data;
			public string Text { get { return Encoding.UTF8.GetString(Data); } }
		}

		public readonly List<Upload> Uploads = new List<Upload>();

		public override string Name { get { return "Save backup"; } }
		public override string[] Hosts { get { return Array.Empty<string>(); } }

		public override Response Handle(Request r)
		{
			if (r.Path != UploadPath) return null;
			if (r.Method != "POST") return Response.Error(405, "POST a form here");
			List<Part> files;
			try { files = r.Parts().Where(p => p.FileName != null).ToList(); }
			catch (FormatException e) { return Response.Error(400, e.Message); }
			if (files.Count == 0) return Response.Error(400, "The form has no file");
			foreach (Part p in files) Uploads.Add(new Upload { Field = p.Name, FileName = p.FileName, ContentType = p.ContentType, Data = p.Data });
			return Response.Text(200, "Stored " + string.Join(", ", files.Select(p => p.FileName)));
		}
	}
}
