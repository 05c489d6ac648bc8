// Stand-in for the Unity engine (UnityEngine.LayerMask): not Unity's code. The layer names are
// Unity's built-in ones and, from layer 8, the user layers that the game names (the project's tag
// manager is not part of the sources, so the stand-in numbers them in a fixed order).
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] LayerNames = BuildNames();

        private int m_Mask;

        private static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] user = { "Terrain", "Trial Items", "Map Decorators", "Mid Depth", "Background Image", "Clipped", "Player", "3D" };
            for (int i = 0; i < user.Length; i++)
            {
                names[8 + i] = user[i];
            }
            return names;
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < 32; i++)
            {
                if (LayerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

    }
}
