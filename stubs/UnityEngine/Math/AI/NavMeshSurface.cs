// Stand-in for the Unity engine (UnityEngine.AI.NavMeshSurface, of the navigation components):
// not Unity's code. Building makes an (empty) NavMeshData; the stand-in's navigation mesh covers
// the whole world whether or not a surface is built.
namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public NavMeshData navMeshData { get; set; }

        public void BuildNavMesh()
        {
            navMeshData = new NavMeshData();
        }

        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            if (navMeshData == null)
            {
                navMeshData = data ?? new NavMeshData();
            }
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
