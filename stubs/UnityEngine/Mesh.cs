// Stand-in for UnityEngine.Mesh: vertex arrays, submesh triangle lists, recalculated normals and bounds.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        // Arrays are replaced, never changed in place, so copies of a mesh do not share later changes.
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[][] submeshes = { new int[0] };
        Bounds box;

        // Set when a MeshFilter made this mesh as its own instance; instanceMark (the mesh's own
        // instance id) tells it from a copy of it.
        internal MeshFilter instanceOwner;
        internal int instanceMark;

        /// <summary>Getters return copies, as in Unity: changing the returned array changes nothing.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])norms.Clone(); }
            set { norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        /// <summary>All submeshes' triangles in order; setting makes a single submesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                int n = 0;
                foreach (int[] s in submeshes) n += s.Length;
                int[] all = new int[n];
                n = 0;
                foreach (int[] s in submeshes) { s.CopyTo(all, n); n += s.Length; }
                return all;
            }
            set
            {
                submeshes = new int[][] { value == null ? new int[0] : (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return submeshes.Length; }
            set
            {
                int[][] s = new int[Math.Max(0, value)][];
                for (int i = 0; i < s.Length; i++) s[i] = i < submeshes.Length ? submeshes[i] : new int[0];
                submeshes = s;
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])submeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= submeshes.Length)
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            int[][] s = (int[][])submeshes.Clone();
            s[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
            submeshes = s;
            RecalculateBounds();
        }

        public Bounds bounds
        {
            get { return box; }
            set { box = value; }
        }

        public void Clear()
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            uvs = new Vector2[0];
            submeshes = new int[][] { new int[0] };
            box = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 mn = verts[0], mx = verts[0];
            foreach (Vector3 v in verts)
            {
                mn = new Vector3(Math.Min(mn.x, v.x), Math.Min(mn.y, v.y), Math.Min(mn.z, v.z));
                mx = new Vector3(Math.Max(mx.x, v.x), Math.Max(mx.y, v.y), Math.Max(mx.z, v.z));
            }
            box = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' face normals (area weighted); split vertices stay apart.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] tris in submeshes)
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    int a = tris[t], b = tris[t + 1], c = tris[t + 2];
                    Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        // A copy that a MeshFilter or renderer owns, named as Unity names it.
        internal Mesh Copy(string copyName)
        {
            Mesh m = new Mesh();
            m.verts = verts; m.norms = norms; m.uvs = uvs; m.submeshes = submeshes; m.box = box;
            m.name = copyName;
            return m;
        }

        // Read-only access for colliders, without copies.
        internal Vector3[] VertexData { get { return verts; } }
        internal Vector2[] UVData { get { return uvs; } }
        internal int[][] SubmeshData { get { return submeshes; } }
    }
}
