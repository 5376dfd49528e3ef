// Stand-in for the Unity engine's LayerMask (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layers: Unity's built-in ones and the game's own.
        static readonly string[] s_layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, "Player", "PopUpLayer", "MascotLayer"
        };

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : System.Array.IndexOf(s_layerNames, layerName);
        }
    }
}
