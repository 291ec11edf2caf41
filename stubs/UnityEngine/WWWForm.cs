// Stand-in for UnityEngine.WWWForm: form fields and files, encoded as multipart/form-data (with files) or urlencoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> fieldNames = new List<string>();
		readonly List<string> fileNames = new List<string>();
		readonly List<string> types = new List<string>();
		readonly List<byte[]> values = new List<byte[]>();
		readonly string boundary;
		bool containsFiles;

		public WWWForm()
		{
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			var rng = new System.Random();
			var b = new char[40];
			for (int i = 0; i < b.Length; i++) b[i] = chars[rng.Next(chars.Length)];
			boundary = new string(b);
		}

		public void AddField(string fieldName, string value)
		{
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			types.Add("text/plain; charset=\"utf-8\"");
			values.Add(Encoding.UTF8.GetBytes(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			containsFiles = true;
			fieldNames.Add(fieldName);
			fileNames.Add(fileName ?? "file.dat");
			types.Add(mimeType ?? "application/octet-stream");
			values.Add(contents);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var h = new Dictionary<string, string>();
				h["Content-Type"] = containsFiles
					? "multipart/form-data; boundary=\"" + boundary + "\""
					: "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				var output = new MemoryStream();
				if (containsFiles)
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						var head = new StringBuilder();
						head.Append("--").Append(boundary).Append("\r\n");
						head.Append("Content-Type: ").Append(types[i]).Append("\r\n");
						head.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
						if (fileNames[i] != null)
							head.Append("; filename=\"").Append(fileNames[i]).Append('"');
						head.Append("\r\n\r\n");
						Write(output, head.ToString());
						output.Write(values[i], 0, values[i].Length);
						Write(output, "\r\n");
					}
					Write(output, "--" + boundary + "--\r\n");
				}
				else
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						if (i > 0) Write(output, "&");
						Write(output, WWW.EscapeURL(fieldNames[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
					}
				}
				return output.ToArray();
			}
		}

		static void Write(Stream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}
}
