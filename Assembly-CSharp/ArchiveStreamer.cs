using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Builds the zip of one plate: each entry's data under its entry name, then the extra files (such
/// as manifest.json) under theirs.
/// </summary>
public class ArchiveStreamer
{
	private ArchiveEntry[] entries;
	private Dictionary<string, byte[]> extraFiles;

	public ArchiveStreamer(ArchiveEntry[] entries, Dictionary<string, byte[]> extraFiles)
	{
		this.entries = entries;
		this.extraFiles = extraFiles;
	}

	/// <summary>
	/// Blocks while the entries build their data; null when one of them is cancelled.
	/// </summary>
	public byte[] GetArchive()
	{
		MemoryStream ms = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		{
			for (int i = 0; i < entries.Length; i++)
			{
				byte[] data = entries[i].GetData();
				if (data == null)
					return null;
				AddFile(zip, entries[i].entryName, data);
			}
			if (extraFiles != null)
			{
				foreach (KeyValuePair<string, byte[]> file in extraFiles)
					AddFile(zip, file.Key, file.Value);
			}
		}
		return ms.ToArray();
	}

	private static void AddFile(ZipArchive zip, string name, byte[] data)
	{
		using (Stream s = zip.CreateEntry(name).Open())
		{
			s.Write(data, 0, data.Length);
		}
	}
}
