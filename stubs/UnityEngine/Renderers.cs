// Stand-in for the engine's MeshFilter, Renderer, MeshRenderer and LineRenderer: they hold the
// mesh, materials and line points the scripts give them; nothing is drawn.
using System;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        [SerializeField]
        Mesh m_Mesh;
        // The copy made by the first read of .mesh, owned by this filter.
        Mesh m_Instance;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // Reading it gives this filter its own copy of the shared mesh (made once).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Instance = m_Mesh;
                }
                else if ((object)m_Instance != m_Mesh)
                {
                    Mesh copy = (Mesh)Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Instance = copy;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Instance = value;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField]
        Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>
        /// Only assignment is offered. Unity's getter, which hands back a copy owned by this
        /// renderer, has no counterpart here.
        /// </summary>
        public Material material
        {
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        Vector3[] m_Positions = new Vector3[0];
        [SerializeField]
        float m_StartWidth = 1f;
        [SerializeField]
        float m_EndWidth = 1f;
        [SerializeField]
        Color m_StartColor = Color.white;
        [SerializeField]
        Color m_EndColor = Color.white;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref m_Positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            m_StartWidth = start;
            m_EndWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            m_StartColor = start;
            m_EndColor = end;
        }

    }
}
