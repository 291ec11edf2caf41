// Stand-in for UnityEngine.MeshFilter: the mesh of a GameObject; reading mesh gives the filter its own copy as Unity does.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>The filter's own instance ("name Instance"), copied from sharedMesh on first read.</summary>
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m == null)
                {
                    m = new Mesh();
                }
                else if (m.instanceOwner == this && m.instanceMark == m.GetInstanceID())
                {
                    return m;
                }
                else
                {
                    m = m.Copy(m.name + " Instance");
                }
                m.instanceOwner = this;
                m.instanceMark = m.GetInstanceID();
                sharedMesh = m;
                return m;
            }
            set { sharedMesh = value; }
        }
    }
}
