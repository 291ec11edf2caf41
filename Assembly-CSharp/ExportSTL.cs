using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes meshes as binary STL: an 80-byte header, the triangle count, then per triangle its unit
/// normal, three corners (little-endian floats) and a zero attribute word. Coordinates are written
/// as they are; the normal follows the triangle's winding.
/// </summary>
public static class ExportSTL
{
	/// <summary>
	/// Writes into the stream and leaves it open.
	/// </summary>
	public static void ExportBinary(Vector3[] verts, List<int[]> tris, Stream stream)
	{
		int numTris = 0;
		foreach (int[] t in tris)
			numTris += t.Length / 3;

		BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true);
		byte[] header = new byte[80];
		byte[] title = Encoding.ASCII.GetBytes("Binary STL from " + SettingsPane.APPNAME);
		Array.Copy(title, header, Math.Min(title.Length, header.Length));
		writer.Write(header);
		writer.Write((uint)numTris);
		foreach (int[] t in tris)
		{
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = verts[t[i]];
				Vector3 b = verts[t[i + 1]];
				Vector3 c = verts[t[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a).normalized;
				WriteVector(writer, n);
				WriteVector(writer, a);
				WriteVector(writer, b);
				WriteVector(writer, c);
				writer.Write((ushort)0);
			}
		}
		writer.Flush();
	}

	/// <summary>
	/// Appends the STL as Base64, for a JSON string field.
	/// </summary>
	public static void ExportBinary(Vector3[] verts, List<int[]> tris, StringBuilder sb)
	{
		MemoryStream ms = new MemoryStream();
		ExportBinary(verts, tris, ms);
		sb.Append(Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length));
	}

	private static void WriteVector(BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}
}
