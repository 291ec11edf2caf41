/*
 * Static helpers that measure meshes (edge length, triangle count, surface area and volume,
 * bounding size, UV extents), copy or rebuild them, clamp their UVs and split vertices shared
 * between submeshes. Each reads the arrays returned by Unity's Mesh properties and, when it
 * changes anything, assigns whole arrays back, since editing those arrays alone does not alter the
 * mesh. RemoveVertexSharing builds its new arrays and hands them to UpdateMesh to install.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class MeshUtils : MonoBehaviour
{
    /// <summary>
    /// Longest triangle edge over mesh.triangles, which spans all submeshes; a mesh with no
    /// triangles gives 0.
    /// </summary>
    public static float MaxEdgeLength (Mesh mesh) {
        Vector3[] verts = mesh.vertices;
        int[] tris = mesh.triangles;
        float len = 0;
        // i points at the third index of each triangle, so i-2, i-1 and i are its corners.
        for (int i = 2; i < tris.Length; i += 3) {
            Vector3 a = verts[tris[i - 2]];
            Vector3 b = verts[tris[i - 1]];
            Vector3 c = verts[tris[i - 0]];
            len = Mathf.Max(len, (a - b).magnitude);
            len = Mathf.Max(len, (b - c).magnitude);
            len = Mathf.Max(len, (c - a).magnitude);
        }
        return len;
    }
    
    public static void CopyMesh (Mesh fromMesh, Mesh toMesh) {
        // Clearing first lets the vertex count change without old triangle indices going out of
        // range.
        toMesh.Clear();
        toMesh.vertices = fromMesh.vertices;
        toMesh.normals = fromMesh.normals;
        toMesh.uv = fromMesh.uv;
        // The submesh count must be set before triangles can be assigned per submesh.
        toMesh.subMeshCount = fromMesh.subMeshCount;
        for (int s = 0; s < fromMesh.subMeshCount; ++s)
            toMesh.SetTriangles(fromMesh.GetTriangles(s), s);
    }
    
    public static int MeshNumTriangles(Mesh mesh) {
        int ntris = 0;
        for (int s = 0; s < mesh.subMeshCount; ++s)
            ntris += mesh.GetTriangles(s).Length;
        // Each triangle uses three indices: 36 indices over all submeshes give 12 triangles.
        return ntris / 3;
    }
    
    /// <summary>
    /// Returns {area, volume}; scale multiplies every vertex first, so area grows with scale² and
    /// volume with scale³.
    /// </summary>
    public static float[] MeshAreaAndVolume(Mesh mesh, float scale) {
        float msurface = 0;
        float mvolume = 0;
        Vector3[] verts = mesh.vertices;
        int[] tris = mesh.triangles;
        for (int i = 2; i < tris.Length; i += 3) {
            Vector3 a = verts[tris[i - 2]] * scale;
            Vector3 b = verts[tris[i - 1]] * scale;
            Vector3 c = verts[tris[i - 0]] * scale;
            
            // Six times the signed volume of the tetrahedron formed with the origin; summed over a
            // closed, consistently wound mesh this gives the enclosed volume, with its sign set by
            // the winding.
            mvolume += Vector3.Dot(Vector3.Cross(a, b), c);
            
            Vector3 side1 = b - a;
            Vector3 side2 = c - a;
            // The cross product's length is twice the triangle's area: corners (0,0,0), (1,0,0),
            // (0,1,0) give 1, halved to 0.5 at the return.
            msurface += Vector3.Cross(side1, side2).magnitude;
        }
        return new []{msurface/2f, mvolume/6f};
    }
    
    public static void UpdateMesh(Mesh mesh, Vector3[] nv, List<int[]> newTris, Vector2[] nu, Vector3[] nn) {
        // copy new vertices
        int nsubm = newTris.Count;
        mesh.Clear();
        // Vertices go in before triangles so every index refers to an existing vertex; nu and nn
        // must have as many entries as nv.
        mesh.vertices = nv;
        mesh.subMeshCount = nsubm;
        
        for (int s = 0; s < nsubm; ++s)
            mesh.SetTriangles(newTris[s], s);
        
        // Set UVs and normals accordingly
        mesh.uv = nu;
        mesh.normals = nn;
    }
    
    public static float MaxSize(Mesh mesh) {
        Vector3 size = mesh.bounds.size;
        return Mathf.Max(size.x, Mathf.Max(size.y, size.z));
    }
    
    /// <summary>
    /// Bounding rectangle of only the UVs that tris references; with an empty tris the sentinels
    /// remain, giving a position of float.MaxValue and negative sizes.
    /// </summary>
    public static Rect UVExtents(Vector2[] UVs, int[] tris) {
        float minx, maxx, miny, maxy;
        minx = miny = float.MaxValue;
        maxx = maxy = float.MinValue;
        foreach (var idx in tris) {
            Vector2 uv = UVs[idx];
            minx = Mathf.Min(uv.x, minx);
            maxx = Mathf.Max(uv.x, maxx);
            miny = Mathf.Min(uv.y, miny);
            maxy = Mathf.Max(uv.y, maxy);
        }
        return new Rect(minx, miny, maxx - minx, maxy - miny);
    }

    /// <summary>
    /// Clamps each UV coordinate into [0, 0.9999]: (1.2, -0.1) becomes (0.9999, 0). Returns whether
    /// anything changed, and only then is the mesh reassigned.
    /// </summary>
    public static bool BoundUVs(Mesh mesh, bool log) {
        bool didChange = false;
        Vector2[] oldUVs = mesh.uv;
        for (int i = 0; i < oldUVs.Length; ++i) {
            if (oldUVs[i][0] < 0) {
                oldUVs[i][0] = 0.0f;
                didChange = true;
            } else if (oldUVs[i][0] > .9999f) {
                oldUVs[i][0] = .9999f;
                didChange = true;
            } 
            if (oldUVs[i][1] < 0) {
                oldUVs[i][1] = 0.0f;
                didChange = true;
            } else if (oldUVs[i][1] > .9999f) {
                oldUVs[i][1] = .9999f;
                didChange = true;
            }
        }
        if (didChange)
            mesh.uv = oldUVs;
        return didChange;
    }
    
    /// <summary>
    /// Gives each submesh its own copy, with position, UV and normal, of every vertex it shares
    /// with an earlier submesh. The uv and normals arrays must be as long as the vertex array.
    /// </summary>
    public static void RemoveVertexSharing(Mesh mesh, bool log) {
        Vector3[]  verts   = mesh.vertices;
        // The output arrays get room for twice the original count and are trimmed to the used
        // length at the end.
        int        nvert   = verts.Length * 2;

        Vector2[]  uvs     = mesh.uv;
        Vector3[]  norms   = mesh.normals;
        Vector3[]  nverts  = new Vector3[nvert];
        Vector2[]  nuvs    = new Vector2[nvert];
        Vector3[]  nnorms  = new Vector3[nvert]; 
        
        for (int i = 0; i < verts.Length; ++i) {
            nverts[i] = verts[i];
            nuvs[i] = uvs[i];
            nnorms[i] = norms[i];
        }
        
        int idx = verts.Length;
        // seen[v] holds the first submesh that used vertex v, or -1 if none has; that submesh
        // keeps the original index.
        int[] seen = new int[verts.Length];
        
        // To be able to fast forward per subm. and the tris that have already been seen in the subm.
        for (int i = 0; i < verts.Length; ++i)
            seen[i] = -1;
        
        int nsubmesh = mesh.subMeshCount;
        
        // collection of created submeshes
        List<int[]> newTris = new List<int[]>(nsubmesh);
        
        for (int s = 0; s < nsubmesh; ++s) {
            int[] tri = mesh.GetTriangles(s);
            // Copy made in this submesh for each shared original vertex.
            Dictionary<int, int> copies = new Dictionary<int, int>();
            
            for (int j = 0; j < tri.Length; ++j) {
                int curr = tri[j];
                
                if (seen[curr] == -1)
                    seen[curr] = s;
                else if (seen[curr] != s) {
                    // A later submesh remaps every use of v to one copy of its own: in a
                    // 100-vertex mesh the first copy gets index 100.
                    int copy;
                    if (copies.TryGetValue(curr, out copy)) {
                        tri[j] = copy;
                        continue;
                    }
                    copies[curr] = idx;
                    nverts[idx]   = verts[curr];
                    nuvs[idx]     = uvs[curr];
                    nnorms[idx]   = norms[curr];
                    tri[j] = idx;
                    ++idx;
                }
            }
            
            // tri, edited in place, becomes this submesh's new index list.
            newTris.Add(tri);
        }
        
        // The mesh is rewritten only when at least one copy was made.
        if (idx != verts.Length) {
            System.Array.Resize(ref nverts, idx);
            System.Array.Resize(ref nuvs, idx);
            System.Array.Resize(ref nnorms, idx);
            MeshUtils.UpdateMesh(mesh, nverts, newTris, nuvs, nnorms);
            if (log)
                Debug.Log("Removed sharing of " + (idx - verts.Length) + " vertices");
        }
    }

    /// <summary>
    /// Returns the first object below obj, inactive ones included, that has a MeshFilter; obj
    /// itself is skipped, and null means there is none.
    /// </summary>
    public static GameObject GetMeshFilterChild (GameObject obj) {
        IEnumerator iter = obj.GetComponentsInChildren<Transform>(true).GetEnumerator(); {
            while (iter.MoveNext()) {
                Transform t = iter.Current as Transform;
                if (t.gameObject != obj && t.GetComponent(typeof(MeshFilter)))
                    return t.gameObject;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Keeps the RGB of c and replaces its alpha with a.
    /// </summary>
    public static Color AlphaColor (Color c, float a) {
        return new Color(c.r, c.g, c.b, a);
    }
}
