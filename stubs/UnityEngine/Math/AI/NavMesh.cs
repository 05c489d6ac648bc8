// Stand-in for the Unity engine (UnityEngine.AI.NavMesh): not Unity's code. The stand-in bakes no
// navigation mesh: it treats the whole world as walkable ground, so a point samples to itself and a
// path runs straight from start to end. Area names are Unity's built-in ones.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly string[] AreaNames = { "Walkable", "Not Walkable", "Jump" };

        public static float avoidancePredictionTime { get; set; } = 2f;

        public static int GetAreaFromName(string areaName)
        {
            for (int i = 0; i < AreaNames.Length; i++)
            {
                if (AreaNames[i] == areaName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Every point lies on the mesh, in the Walkable area (0).
            hit = new NavMeshHit();
            if ((areaMask & 1) == 0 || maxDistance < 0f)
            {
                return false;
            }
            hit.position = sourcePosition;
            hit.normal = Vector3.up;
            hit.distance = 0f;
            hit.mask = 1;
            hit.hit = true;
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            if ((areaMask & 1) == 0)
            {
                return false;
            }
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
