// Stand-in for the engine's MeshFilter, Renderer, MeshRenderer and LineRenderer: they hold the
// mesh, materials and line points the scripts give them; nothing is drawn.
using System;
using System.Collections.Generic;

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
        // Copies made by reading .material / .materials, owned by this renderer.
        readonly List<Material> m_Instances = new List<Material>();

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

        Material Instance(int index)
        {
            Material m = m_Materials[index];
            if (m != null && !m_Instances.Contains(m))
            {
                m = new Material(m);
                m.name = m_Materials[index].name + " (Instance)";
                m_Materials[index] = m;
                m_Instances.Add(m);
            }
            return m;
        }

        // Reading it gives this renderer its own copy of the shared material.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        // World-space box around the mesh of the object's MeshFilter.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                return Mesh.TransformBounds(transform.localToWorldMatrix, filter.sharedMesh.bounds);
            }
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
