using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static helpers that build a mesh in code: Initialize gives a new mesh for a GameObject with one
/// submesh per material, each CreateCircleGeometry call fills the next submesh, and Finalize puts
/// the mesh on the object. Shapes lie in the local x-y plane and face -z.
/// </summary>
[Serializable]
public class ProceduralGeoGen : MonoBehaviour {
	class Builder {
		public List<Vector3> vertices = new List<Vector3>();
		public List<Vector3> normals = new List<Vector3>();
		public List<Vector2> uvs = new List<Vector2>();
		public List<int[]> submeshes = new List<int[]>();
		public int subMeshCount;
	}

	// Meshes between Initialize and Finalize.
	static Dictionary<Mesh, Builder> building = new Dictionary<Mesh, Builder>();

	public static Mesh Initialize(GameObject gameObject, int subMeshCount, Material[] materials) {
		if (gameObject.GetComponent<MeshFilter>() == null) gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null) meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.materials = materials;

		Mesh mesh = new Mesh();
		mesh.name = "Procedural " + gameObject.name;
		Builder builder = new Builder();
		builder.subMeshCount = subMeshCount;
		building[mesh] = builder;
		return mesh;
	}

	/// <summary>
	/// A flat ring from innerRadius to outerRadius around center, in the next submesh. u runs once
	/// round the ring and v from the inner to the outer edge.
	/// </summary>
	public static void CreateCircleGeometry(Mesh mesh, Vector3 center, int segments, float innerRadius, float outerRadius) {
		Builder b = building[mesh];
		int start = b.vertices.Count;
		for (int i = 0; i <= segments; i++) {
			float u = (float)i / segments;
			float angle = u * 2f * Mathf.PI;
			Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
			AddVertex(b, center + dir * innerRadius, new Vector2(u, 0f));
			AddVertex(b, center + dir * outerRadius, new Vector2(u, 1f));
		}
		int[] tris = new int[segments * 6];
		for (int i = 0; i < segments; i++) {
			int inner0 = start + 2 * i;
			int outer0 = inner0 + 1;
			int inner1 = inner0 + 2;
			int outer1 = inner0 + 3;
			// Clockwise as seen from -z.
			tris[i * 6 + 0] = inner0;
			tris[i * 6 + 1] = outer1;
			tris[i * 6 + 2] = outer0;
			tris[i * 6 + 3] = inner0;
			tris[i * 6 + 4] = inner1;
			tris[i * 6 + 5] = outer1;
		}
		b.submeshes.Add(tris);
	}

	/// <summary>
	/// A flat disc of the given radius around center, in the next submesh, mapped flat onto the
	/// texture.
	/// </summary>
	public static void CreateCircleGeometry(Mesh mesh, Vector3 center, int segments, float radius) {
		Builder b = building[mesh];
		int start = b.vertices.Count;
		AddVertex(b, center, new Vector2(0.5f, 0.5f));
		for (int i = 0; i <= segments; i++) {
			float angle = (float)i / segments * 2f * Mathf.PI;
			Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
			AddVertex(b, center + dir * radius, new Vector2(0.5f + 0.5f * dir.x, 0.5f + 0.5f * dir.y));
		}
		int[] tris = new int[segments * 3];
		for (int i = 0; i < segments; i++) {
			tris[i * 3 + 0] = start;
			tris[i * 3 + 1] = start + 2 + i;
			tris[i * 3 + 2] = start + 1 + i;
		}
		b.submeshes.Add(tris);
	}

	/// <summary>
	/// Writes the shapes into the mesh and gives it to the object. Submeshes never filled stay
	/// empty.
	/// </summary>
	public static void Finalize(GameObject gameObject, Mesh mesh) {
		Builder b = building[mesh];
		building.Remove(mesh);

		mesh.vertices = b.vertices.ToArray();
		mesh.normals = b.normals.ToArray();
		mesh.uv = b.uvs.ToArray();
		mesh.subMeshCount = Mathf.Max(b.subMeshCount, b.submeshes.Count);
		for (int s = 0; s < mesh.subMeshCount; s++)
			mesh.SetTriangles(s < b.submeshes.Count ? b.submeshes[s] : new int[0], s);
		mesh.RecalculateBounds();

		gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
	}

	static void AddVertex(Builder b, Vector3 position, Vector2 uv) {
		b.vertices.Add(position);
		b.normals.Add(-Vector3.forward);
		b.uvs.Add(uv);
	}
}
