using System;
using UnityEngine;

/// <summary>
/// A part's geometry in the form Geometry tessellates. The arrays may be longer than the data
/// (numVerts vertices, numTids triangle indices) to leave room for new geometry; ShrinkToFit
/// trims them.
/// dnorms are the displacement normals: a vertex moves by its dnorm times the map value, and only
/// edges with a dnorm longer than Inventory.MIN_NORM are split.
/// masterMap rings together vertices at one position (see Geometry.CreateMasterMap), enMap gives
/// each edge its neighbour edge (Geometry.CreateEdgeNeighborMap), and mvList lists the rings for
/// Displace (Geometry.CreateMultiVertexList).
/// </summary>
public class PartMesh {
	public Vector3[] verts;
	public int[] tids;
	public Vector2[] uvs;
	public Vector3[] dnorms;
	public int[] masterMap;
	public int[] enMap;
	public int[] mvList;
	public int numVerts;
	public int numTids;

	/// <summary>
	/// Makes this a copy of src with room for maxVerts vertices and maxTids indices, positions
	/// scaled by scale. With copyMaps the master and neighbour maps come too, so the copy can be
	/// tessellated; the unused neighbour entries are -1.
	/// </summary>
	public void DeepCopyFrom(PartMesh src, int maxVerts, int maxTids, float scale, bool copyMaps) {
		int vcap = Math.Max(maxVerts, src.numVerts);
		int tcap = Math.Max(maxTids, src.numTids);
		numVerts = src.numVerts;
		numTids = src.numTids;

		verts = new Vector3[vcap];
		uvs = new Vector2[vcap];
		dnorms = new Vector3[vcap];
		for (int i = 0; i < numVerts; i++) {
			verts[i] = src.verts[i] * scale;
			uvs[i] = src.uvs[i];
			dnorms[i] = src.dnorms[i];
		}
		tids = new int[tcap];
		Array.Copy(src.tids, tids, numTids);

		if (copyMaps) {
			masterMap = new int[vcap];
			for (int i = 0; i < vcap; i++) masterMap[i] = i < numVerts ? src.masterMap[i] : i;
			enMap = new int[tcap];
			for (int i = 0; i < tcap; i++) enMap[i] = i < numTids ? src.enMap[i] : -1;
		} else {
			masterMap = null;
			enMap = null;
		}
		mvList = null;
	}

	/// <summary>
	/// Trims the arrays to the data they hold.
	/// </summary>
	public void ShrinkToFit() {
		Array.Resize(ref verts, numVerts);
		Array.Resize(ref uvs, numVerts);
		Array.Resize(ref dnorms, numVerts);
		Array.Resize(ref tids, numTids);
		if (masterMap != null) Array.Resize(ref masterMap, numVerts);
		if (enMap != null) Array.Resize(ref enMap, numTids);
	}
}
