// Stand-in for the Unity engine's renderers, MeshFilter and Projector (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    // Holds its materials; reading material or materials gives this renderer its own copies, as Unity does.
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                    m_materials = new Material[1];
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                if (m_materials.Length == 0)
                    sharedMaterial = new Material((Shader)null) { name = "Default-Diffuse" };
                InstanceMaterials();
                return m_materials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return (Material[])m_materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        void InstanceMaterials()
        {
            for (int i = 0; i < m_materials.Length; i++)
            {
                if (m_materials[i] != null && !ReferenceEquals(m_materials[i].m_owner, this))
                {
                    Material copy = new Material(m_materials[i]);
                    copy.name = m_materials[i].name + " (Instance)";
                    copy.m_owner = this;
                    m_materials[i] = copy;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; }
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public SkinnedMeshRenderer()
        {
            bones = new Transform[0];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }
}
