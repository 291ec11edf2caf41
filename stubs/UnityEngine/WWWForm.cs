// Stand-in for UnityEngine.WWWForm: files, encoded as multipart/form-data.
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

		public WWWForm()
		{
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			var rng = new System.Random();
			var b = new char[40];
			for (int i = 0; i < b.Length; i++) b[i] = chars[rng.Next(chars.Length)];
			boundary = new string(b);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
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
				// The form is always sent as multipart here, even with no file added, whereas
				// Unity's WWWForm gives application/x-www-form-urlencoded when it holds no file.
				h["Content-Type"] = "multipart/form-data; boundary=\"" + boundary + "\"";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				var output = new MemoryStream();
				for (int i = 0; i < fieldNames.Count; i++)
				{
					var head = new StringBuilder();
					head.Append("--").Append(boundary).Append("\r\n");
					head.Append("Content-Type: ").Append(types[i]).Append("\r\n");
					head.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append("\"; filename=\"").Append(fileNames[i]).Append('"');
					head.Append("\r\n\r\n");
					Write(output, head.ToString());
					output.Write(values[i], 0, values[i].Length);
					Write(output, "\r\n");
				}
				Write(output, "--" + boundary + "--\r\n");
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
