using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The part store (Inventory.global, on a global GameObject). It hands out parts' base objects,
/// their geometry subdivided to a level, their bounds, and the images of the image kits, and
/// keeps what it built in caches. Kit 0 is the only part kit.
/// </summary>
[Serializable]
public class Inventory : MonoBehaviour, IInventory {
	[NonSerialized]
	public static Inventory global;

	// Edges are only split where a vertex's displacement normal is longer than this.
	public const float MIN_NORM = 0.01f;

	// The images of image kit item n are the textures DispMaps/n.
	public const string DISPMAPS_PATH = "DispMaps/";
	// Tiles per side of an image.
	public const int DISPMAP_TILES = 4;

	// Meshes of up to 65000 vertices can be shown.
	public const int MAX_VERTS = 65000;

	// Most parts kept in the cache.
	public int maxCachedParts = 64;

	class CachedPart {
		public PartMesh part;
		public float lastUsed;
	}

	Dictionary<long, CachedPart> parts = new Dictionary<long, CachedPart>();
	Dictionary<long, PartData> partData = new Dictionary<long, PartData>();
	Dictionary<long, DispMap> dispMaps = new Dictionary<long, DispMap>();

	public void Awake() {
		global = this;
	}

	/// <summary>
	/// The part's prefab, whose MeshFilter child holds the base mesh.
	/// </summary>
	public GameObject GetPartObject(int kit, int id) {
		return PartSupplier.GetPart(id.ToString("D5"));
	}

	/// <summary>
	/// The bounds of the part's base mesh, or null when the part has no mesh.
	/// </summary>
	public PartData GetPartData(int kit, int id) {
		long key = Key(kit, id, 0);
		PartData data;
		if (partData.TryGetValue(key, out data)) return data;
		Mesh mesh = GetBaseMesh(kit, id);
		if (mesh == null) return null;
		Vector3[] v = mesh.vertices;
		if (v.Length == 0) return null;
		Vector3 min = v[0];
		Vector3 max = v[0];
		for (int i = 1; i < v.Length; i++) {
			min = Vector3.Min(min, v[i]);
			max = Vector3.Max(max, v[i]);
		}
		data = new PartData(min, max);
		partData[key] = data;
		return data;
	}

	/// <summary>
	/// Parts are built as soon as they are asked for, so a part is ready whenever it has a mesh.
	/// </summary>
	public bool IsPartReady(int kit, int id, int level) {
		return parts.ContainsKey(Key(kit, id, level)) || GetBaseMesh(kit, id) != null;
	}

	/// <summary>
	/// The part's base mesh subdivided level times (0 is the base mesh itself), with its maps and
	/// multi-vertex list; null when the part has no mesh. The result is shared: callers must not
	/// change it.
	/// </summary>
	public PartMesh GetPart(int kit, int id, int level, Inv.PartFlags flags) {
		long key = Key(kit, id, level);
		CachedPart cached;
		if (parts.TryGetValue(key, out cached)) {
			cached.lastUsed = Time.time;
			return cached.part;
		}

		PartMesh part;
		if (level == 0) {
			part = BuildBasePart(kit, id);
		} else {
			// Subdivision starts from the base part, which is cached along the way.
			PartMesh basePart = GetPart(kit, id, 0, Inv.PartFlags.LRUCACHE);
			part = basePart == null ? null : Subdivide(basePart, level);
		}

		if (part != null && (flags & Inv.PartFlags.LRUCACHE) != 0) {
			cached = new CachedPart();
			cached.part = part;
			cached.lastUsed = Time.time;
			parts[key] = cached;
			while (parts.Count > maxCachedParts) Drop(LeastRecentlyUsed());
		}
		return part;
	}

	/// <summary>
	/// Drops up to count cached parts last used before time olderThan, the least recently used
	/// first.
	/// </summary>
	public void Timeout(int count, float olderThan) {
		for (int i = 0; i < count; i++) {
			long key = LeastRecentlyUsed();
			if (key == -1 || parts[key].lastUsed >= olderThan) return;
			Drop(key);
		}
	}

	public DispMap GetDispMap(int kit, int item, int log2TileDim) {
		long key = Key(kit, item, log2TileDim);
		DispMap map;
		if (dispMaps.TryGetValue(key, out map)) return map;

		int tileDim = 1 << log2TileDim;
		if (item == 0) {
			// The empty image: one blank tile.
			map = new DispMap(1, tileDim);
		} else {
			map = new DispMap(DISPMAP_TILES, tileDim);
			Texture2D tex = Resources.Load(DISPMAPS_PATH + item, typeof(Texture2D)) as Texture2D;
			if (tex == null) {
				Debug.Log("No image for image kit item " + item);
			} else {
				// The image is resampled to the map's size; its grey level is the value.
				Color[] src = tex.GetPixels();
				int size = DISPMAP_TILES * tileDim;
				for (int y = 0; y < size; y++) {
					float sy = (y + 0.5f) * tex.height / size - 0.5f;
					for (int x = 0; x < size; x++) {
						float sx = (x + 0.5f) * tex.width / size - 0.5f;
						Color c = TextureScale.Sample(src, tex.width, tex.height, sx, sy);
						map.pixes[y * size + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
					}
				}
			}
		}
		dispMaps[key] = map;
		return map;
	}

	static long Key(int kit, int id, int level) {
		return ((long)kit << 40) | ((long)(uint)id << 8) | (uint)level;
	}

	long LeastRecentlyUsed() {
		long oldest = -1;
		float oldestTime = float.MaxValue;
		foreach (KeyValuePair<long, CachedPart> entry in parts) {
			if (entry.Value.lastUsed < oldestTime) {
				oldestTime = entry.Value.lastUsed;
				oldest = entry.Key;
			}
		}
		return oldest;
	}

	void Drop(long key) {
		parts.Remove(key);
	}

	Mesh GetBaseMesh(int kit, int id) {
		GameObject obj = GetPartObject(kit, id);
		if (obj == null) return null;
		GameObject child = MeshUtils.GetMeshFilterChild(obj);
		if (child == null) return null;
		return ((MeshFilter)child.GetComponent(typeof(MeshFilter))).sharedMesh;
	}

	/// <summary>
	/// The base mesh as a PartMesh, with its vertex normals as displacement normals.
	/// </summary>
	PartMesh BuildBasePart(int kit, int id) {
		Mesh mesh = GetBaseMesh(kit, id);
		if (mesh == null) return null;

		PartMesh part = new PartMesh();
		part.verts = mesh.vertices;
		part.tids = mesh.triangles;
		part.numVerts = part.verts.Length;
		part.numTids = part.tids.Length;

		part.uvs = mesh.uv;

		Vector3[] normals = mesh.normals;
		part.dnorms = new Vector3[part.numVerts];
		for (int i = 0; i < part.numVerts; i++) part.dnorms[i] = normals[i].normalized;

		part.masterMap = Geometry.CreateMasterMap(part.verts);
		part.enMap = new int[part.numTids];
		Geometry.CreateEdgeNeighborMap(ref part);
		part.mvList = Geometry.CreateMultiVertexList(part.masterMap);
		return part;
	}

	/// <summary>
	/// Splits the edges level times over, down to the mean edge length over 2^level, as far as
	/// the vertex limit allows.
	/// </summary>
	PartMesh Subdivide(PartMesh basePart, int level) {
		int growth = 1 << (2 * level);
		int maxVerts = (int)Mathf.Min(MAX_VERTS, (float)basePart.numVerts * growth * 2);
		int maxTids = (int)Mathf.Min(MAX_VERTS * 6f, (float)basePart.numTids * growth * 2);

		PartMesh part = new PartMesh();
		part.DeepCopyFrom(basePart, maxVerts, maxTids, 1f, true);

		float edges = 0;
		for (int i = 0; i < basePart.numTids; i++) {
			int j = (i % 3 == 2) ? i - 2 : i + 1;
			edges += (basePart.verts[basePart.tids[i]] - basePart.verts[basePart.tids[j]]).magnitude;
		}
		float meanEdge = basePart.numTids > 0 ? edges / basePart.numTids : 0;

		Geometry.Tesselate(part, meanEdge / (1 << level), MIN_NORM, level);
		part.ShrinkToFit();
		part.mvList = Geometry.CreateMultiVertexList(part.masterMap);
		return part;
	}
}
