// Stand-in for UnityEngine.TextAsset: a data file from the Resources folder.
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(string assetName, byte[] contents)
		{
			name = assetName;
			data = contents;
		}

		public byte[] bytes { get { return data; } }

		/// <summary>The contents as UTF-8 (a byte order mark chooses the encoding and is dropped).</summary>
		public string text
		{
			get
			{
				using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
					return reader.ReadToEnd();
			}
		}
	}
}
