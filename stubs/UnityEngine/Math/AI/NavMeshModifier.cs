// Stand-in for the Unity engine (UnityEngine.AI.NavMeshModifier, of the navigation components):
// not Unity's code. A plain stand-in: it holds its fields.
namespace UnityEngine.AI
{
    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
