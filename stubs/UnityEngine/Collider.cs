// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider, MeshCollider and Collider2D: world bounds and real ray / sphere casts against their shapes.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Casts the ray against this collider alone, whatever its layer; false when disabled or inactive.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 d = ray.direction;
            if (d.sqrMagnitude == 0) return false;
            return Cast(ray.origin, d.normalized, 0, maxDistance, out hitInfo);
        }

        // The first contact of a sphere of the given radius (0 for a ray) moving from o along the unit
        // direction d, within maxDistance. Shapes the sphere already touches at the start are not hit.
        internal virtual bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            Vector3 lo = Vector3.zero, hi = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = MatrixMath.MultiplyPoint3x4(m, new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z));
                if (i == 0) { lo = p; hi = p; continue; }
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // The local box of the MeshFilter's mesh, when the object has one; colliders added to such an object fit it.
        internal bool MeshBounds(out Bounds b)
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            b = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return mf != null && mf.sharedMesh != null;
        }

        // Casts against triangles given in local space through the object's transform; front faces only,
        // as Unity's queries skip back faces.
        internal bool CastTriangles(Vector3[] local, int[][] lists, Vector2[] uv, Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] w = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++) w[i] = MatrixMath.MultiplyPoint3x4(m, local[i]);
            // A mirroring transform turns the winding over; swap two corners to keep faces outward.
            bool flip = Determinant3(m) < 0;
            float best = maxDistance;
            bool found = false;
            foreach (int[] tris in lists)
            {
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    int ia = tris[t], ib = flip ? tris[t + 2] : tris[t + 1], ic = flip ? tris[t + 1] : tris[t + 2];
                    float tHit;
                    Vector3 point;
                    if (!SweepTriangle(o, d, radius, w[ia], w[ib], w[ic], best, out tHit, out point)) continue;
                    best = tHit;
                    found = true;
                    Vector3 bc = Barycentric(point, w[tris[t]], w[tris[t + 1]], w[tris[t + 2]]);
                    hit.point = point;
                    hit.distance = tHit;
                    hit.collider = this;
                    if (uv != null && uv.Length == local.Length)
                        hit.textureCoord = uv[tris[t]] * bc.x + uv[tris[t + 1]] * bc.y + uv[tris[t + 2]] * bc.z;
                }
            }
            return found;
        }

        static float Determinant3(Matrix4x4 m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }

        // Weights of a, b and c for a point in the triangle's plane.
        static Vector3 Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 v0 = b - a, v1 = c - a, v2 = p - a;
            float d00 = Vector3.Dot(v0, v0), d01 = Vector3.Dot(v0, v1), d11 = Vector3.Dot(v1, v1);
            float d20 = Vector3.Dot(v2, v0), d21 = Vector3.Dot(v2, v1);
            float den = d00 * d11 - d01 * d01;
            if (den == 0) return new Vector3(1, 0, 0);
            float v = (d11 * d20 - d01 * d21) / den;
            float w = (d00 * d21 - d01 * d20) / den;
            return new Vector3(1 - v - w, v, w);
        }

        // First time in [0, maxT] at which the moving sphere touches the front side of triangle abc:
        // on its face, else (for a sphere) on an edge or a corner.
        static bool SweepTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, float maxT, out float tHit, out Vector3 point)
        {
            tHit = 0; point = Vector3.zero;
            Vector3 n = Vector3.Cross(b - a, c - a);
            float len = n.magnitude;
            if (len == 0) return false;
            n = n / len;
            float denom = Vector3.Dot(n, d);
            if (denom >= 0) return false;
            float dist0 = Vector3.Dot(n, o - a);
            if (dist0 >= r)
            {
                float t = (dist0 - r) / -denom;
                if (t > maxT) return false;
                Vector3 q = o + d * t - n * r;
                Vector3 bc = Barycentric(q, a, b, c);
                const float eps = -1e-6f;
                if (bc.x >= eps && bc.y >= eps && bc.z >= eps)
                {
                    tHit = t; point = q;
                    return true;
                }
            }
            if (r <= 0) return false;
            bool found = false;
            float best = maxT;
            Vector3[] corners = { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = corners[i], e = corners[(i + 1) % 3] - p;
                float t;
                // Corner: a sphere of radius r around it.
                Vector3 m = o - p;
                float mb = Vector3.Dot(m, d), mc = Vector3.Dot(m, m) - r * r;
                float disc = mb * mb - mc;
                if (mc > 0 && disc >= 0)
                {
                    t = -mb - (float)Math.Sqrt(disc);
                    if (t >= 0 && t <= best) { best = t; point = p; found = true; }
                }
                // Edge: a cylinder of radius r around the segment.
                float ee = Vector3.Dot(e, e), md = Vector3.Dot(m, e), nd = Vector3.Dot(d, e);
                float qa = ee - nd * nd;
                if (ee == 0 || Math.Abs(qa) < 1e-9f) continue;
                float qb = ee * mb - nd * md;
                float qc = ee * (Vector3.Dot(m, m) - r * r) - md * md;
                float qdisc = qb * qb - qa * qc;
                if (qc <= 0 || qdisc < 0) continue;
                t = (-qb - (float)Math.Sqrt(qdisc)) / qa;
                if (t < 0 || t > best) continue;
                float s = (md + t * nd) / ee;
                if (s < 0 || s > 1) continue;
                best = t; point = p + e * s; found = true;
            }
            if (!found) return false;
            tHit = best;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The quads of a box over corners numbered x + 2y + 4z (0 = min side), wound outward.
        static readonly int[][] boxTriangles = { new int[] {
            0, 4, 6, 0, 6, 2,   1, 3, 7, 1, 7, 5,
            0, 1, 5, 0, 5, 4,   2, 6, 7, 2, 7, 3,
            0, 2, 3, 0, 3, 1,   4, 5, 7, 4, 7, 6 } };

        /// <summary>Added to an object with a mesh, the box fits the mesh, as in Unity.</summary>
        protected internal override void Initialize()
        {
            Bounds b;
            if (MeshBounds(out b)) { center = b.center; size = b.size; }
        }

        public override Bounds bounds
        {
            get { return TransformBounds(transform.localToWorldMatrix, new Bounds(center, size)); }
        }

        internal override bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
        {
            Vector3 h = size * 0.5f;
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
            return CastTriangles(corners, boxTriangles, null, o, d, radius, maxDistance, out hit);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        /// <summary>Added to an object with a mesh, the sphere fits the mesh, as in Unity.</summary>
        protected internal override void Initialize()
        {
            Bounds b;
            if (MeshBounds(out b))
            {
                center = b.center;
                Vector3 e = b.extents;
                radius = Math.Max(e.x, Math.Max(e.y, e.z));
            }
        }

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2); }
        }

        internal override bool Cast(Vector3 o, Vector3 d, float castRadius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius, R = r + castRadius;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), k = Vector3.Dot(m, m) - R * R;
            if (k <= 0) return false;
            float disc = b * b - k;
            if (disc < 0) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0 || t > maxDistance) return false;
            Vector3 n = (o + d * t - c) / R;
            hit.point = c + n * r;
            hit.distance = t;
            hit.collider = this;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>Added to an object with a MeshFilter, the collider takes its mesh, as in Unity.</summary>
        protected internal override void Initialize()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null) sharedMesh = mf.sharedMesh;
        }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(transform.localToWorldMatrix, sharedMesh.bounds);
            }
        }

        /// <summary>Casts against the mesh triangles; textureCoord is the hit's barycentric mix of the triangle's UVs.</summary>
        internal override bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
        {
            if (sharedMesh == null) { hit = new RaycastHit(); return false; }
            return CastTriangles(sharedMesh.VertexData, sharedMesh.SubmeshData, sharedMesh.UVData, o, d, radius, maxDistance, out hit);
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>A unit square around the object, scaled with it (Unity's default 2D box).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0));
            }
        }

        /// <summary>Whether the world point lies in the bounds on x and y.</summary>
        public bool OverlapPoint(Vector2 point)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }
}
