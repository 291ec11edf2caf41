// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer and SpriteRenderer: materials (instanced on read as Unity does), bounds and visibility; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        // Replaced, never changed in place, so arrays handed out never change under their holder.
        Material[] mats = new Material[0];

        public bool enabled = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                m[0] = value;
                mats = m;
            }
        }

        // Slot i as this renderer's own instance: a material it did not make is copied once, named "name (Instance)".
        Material Instanced(int i)
        {
            Material m = mats[i];
            if (m == null || (m.instanceOwner == this && m.instanceMark == m.GetInstanceID())) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.instanceOwner = this;
            copy.instanceMark = copy.GetInstanceID();
            Material[] all = (Material[])mats.Clone();
            all[i] = copy;
            mats = all;
            return copy;
        }

        /// <summary>The first material as this renderer's own instance; null when there is none.</summary>
        public Material material
        {
            get { return mats.Length > 0 ? Instanced(0) : null; }
            set { sharedMaterial = value; }
        }

        /// <summary>All materials as this renderer's own instances.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++) Instanced(i);
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        /// <summary>World-space box around the mesh of the object's MeshFilter (a point at the position without one).</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return Collider.TransformBounds(transform.localToWorldMatrix, mf.sharedMesh.bounds);
            }
        }

        /// <summary>True while some enabled camera whose culling mask holds the object's layer has the bounds in its view.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && (c.cullingMask & (1 << gameObject.layer)) != 0 && c.Sees(b))
                        return true;
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = new Color(1, 1, 1, 1), endColor = new Color(1, 1, 1, 1);
        public Vector3[] positions = new Vector3[0];

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        public void SetVertexCount(int count)
        {
            Vector3[] p = new Vector3[count];
            for (int i = 0; i < count && i < positions.Length; i++) p[i] = positions[i];
            positions = p;
        }

        public void SetPosition(int index, Vector3 position)
        {
            // Unity only logs an error for an index past the vertex count.
            if (index >= 0 && index < positions.Length) positions[index] = position;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Sprite : Object
    {
    }
}
