/*
 * Makes placeholder assets and objects for the scene. The cube and quad meshes are built on the
 * first call and cached. Textures, materials and clips are new on each call. Model, GuiTex and
 * GuiText start from an object from Obj and add components.
 */
using UnityEngine;

/// <summary>
/// Blank placeholder art for the scene: unit cube and quad meshes, one-colour textures, plain
/// materials and silent clips.
/// </summary>
public static partial class Scene {
	/// <summary>
	/// Cache filled on first use; every caller shares the same mesh, so editing a returned mesh
	/// changes it everywhere.
	/// </summary>
	static Mesh cube, quad;

	public static Mesh CubeMesh() {
		if (cube != null) return cube;
		cube = new Mesh();
		cube.name = "Cube";
		Vector3[] v = new Vector3[24];
		Vector3[] n = new Vector3[24];
		Vector2[] uv = new Vector2[24];
		int[] tris = new int[36];
		Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
		for (int f = 0; f < 6; f++) {
			Vector3 nrm = normals[f];
			// a cycles the normal's components, giving a perpendicular axis, and b completes the
			// face's frame; for right (1,0,0), a is (0,0,1) and b is (0,-1,0).
			Vector3 a = new Vector3(nrm.y, nrm.z, nrm.x), b = Vector3.Cross(nrm, a);
			for (int k = 0; k < 4; k++) {
				// k = 0..3 visits the face corners (s,t) = (-,-), (+,-), (+,+), (-,+) in order
				// round the face.
				float s = k == 0 || k == 3 ? -0.5f : 0.5f, t = k < 2 ? -0.5f : 0.5f;
				// The face centre sits half a unit along its normal, so the cube spans -0.5 to 0.5
				// on each axis.
				v[f * 4 + k] = nrm * 0.5f + a * s + b * t;
				n[f * 4 + k] = nrm;
				uv[f * 4 + k] = new Vector2(s + 0.5f, t + 0.5f);
			}
			int[] order = { 0, 1, 2, 0, 2, 3 };	// clockwise seen from outside, as Unity's front faces
			// Each face owns four vertices so normals stay flat; face f uses vertices f*4 to
			// f*4+3, 24 in all.
			for (int k = 0; k < 6; k++) tris[f * 6 + k] = f * 4 + order[k];
		}
		cube.vertices = v;
		cube.normals = n;
		cube.uv = uv;
		cube.triangles = tris;
		cube.RecalculateBounds();
		return cube;
	}

	public static Mesh QuadMesh() {
		if (quad != null) return quad;
		quad = new Mesh();
		quad.name = "Quad";
		quad.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		quad.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		quad.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
		quad.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
		quad.RecalculateBounds();
		return quad;
	}

	public static Texture2D Blank(int w = 16, int h = 16) {
		return new Texture2D(w, h);
	}

	public static Material PlainMaterial(string name = "Plain") {
		Material m = new Material(Shader.Find("Diffuse"));
		m.name = name;
		return m;
	}

	public static AudioClip Silent(string name, float seconds = 1) {
		// Mono at 44100 samples per second, truncated: 1.5 s gives 66150 samples.
		return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
	}

	/// <summary>A mesh object with renderer and collider, as a cube or quad model would be.</summary>
	public static GameObject Model(string name, GameObject parent, Mesh mesh, bool collider = true) {
		GameObject go = Obj(name, parent);
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		// Each model gets a new material of its own.
		go.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial();
		if (collider) go.AddComponent<BoxCollider>();
		return go;
	}

	/// <summary>A legacy GUITexture at a pixel inset (scale zero, as GUI elements are placed).</summary>
	public static GUITexture GuiTex(string name, GameObject parent, Rect inset, Texture texture = null) {
		GameObject go = Obj(name, parent);
		go.transform.localScale = Vector3.zero;
		GUITexture t = go.AddComponent<GUITexture>();
		// With no texture given, a 16 x 16 blank is used.
		t.texture = texture != null ? texture : Blank();
		t.pixelInset = inset;
		return t;
	}

	public static GUIText GuiText(string name, GameObject parent, Vector2 offset, string text, int fontSize = 20) {
		GameObject go = Obj(name, parent);
		go.transform.localScale = Vector3.zero;
		GUIText t = go.AddComponent<GUIText>();
		t.text = text;
		t.pixelOffset = offset;
		t.fontSize = fontSize;
		return t;
	}
}
