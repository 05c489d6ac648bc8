// Stand-in for the Unity engine: not Unity's code. Walks the NavMeshAgents once a frame: an
// operation that the core frame loop ticks every frame and that never finishes.
namespace UnityEngine.AI
{
    internal sealed class NavMeshAgentDriver : AsyncOperation
    {
        private static NavMeshAgentDriver instance;

        /// <summary>Has the frame loop tick the agents (again after an Engine.Reset dropped the operation).</summary>
        internal static void Ensure()
        {
            if (instance == null)
            {
                instance = new NavMeshAgentDriver();
            }
            instance.Track();
        }

        internal override bool IsDoneNow()
        {
            return false;
        }

        internal override void Tick()
        {
            NavMeshAgent.StepAll(Time.deltaTime);
        }
    }
}
