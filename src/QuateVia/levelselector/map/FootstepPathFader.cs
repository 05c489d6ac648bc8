using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Updates footstep path alphas so that all the paths eventually fade
    /// out
    /// </summary>
    [RequireComponent(typeof(FootstepPath))]
    public class FootstepPathFader : MonoBehaviour
    {
        private const int MAX_STEPS_TO_SHOW = 30;

        private MapLevelCreator creator;
        
        public FootstepPath path;
        
        public MapLevelCreator LevelCreator
        {
            get
            {
                if (creator == null)
                {
                    creator = FindObjectOfType<MapLevelCreator>();
                }
                return creator;
            }
        }
        
        public FootstepPath Path
        {
            get
            {
                if (path == null)
                {
                    path = GetComponent<FootstepPath>();
                }
                return path;
            }
        }

        private List<StepPath> pathPool = new List<StepPath>(10);

        /// <summary>
        /// Static so only the first fader to run in a frame updates all paths; the others skip.
        /// </summary>
        private static int lastUpdatedFrame = 0;

        private void LateUpdate()
        {
            if (lastUpdatedFrame != Time.frameCount)
            {
                lastUpdatedFrame = Time.frameCount;
                // Update the fading
                // Fade each footprints alpha by 'fadePerStep' amounts
                // First collect all of the footsteps from all batches so
                // that they can all sum sensibly together
                float firstAlpha = 1f;
                float fadePerStep = 1f / 30f;
                int stepCount = 0;
                pathPool.Clear();
                // Walks batches and paths from newest to oldest so the latest path gets full
                // alpha.
                for (int i = LevelCreator.levelBatches.Count - 1; i >= 0; --i)
                {
                    var paths = LevelCreator.levelBatches[i].pathCreator.Paths;
                    for (int j = paths.Count - 1; j >= 0; --j)
                    {
                        var path = paths[j];
                        // Only take FootstepPaths into a pool for this
                        if (path is FootstepPath)
                        {
                            // To make this more efficient, if the stepcount is
                            // above the given treshold, stop caring about it any longer
                            if (stepCount < MAX_STEPS_TO_SHOW)
                            {
                                pathPool.Add(path);
                            }
                            else
                            {
                                // Just make them invisible, because they can't be visible otherwise
                                path.Alpha = 0f;
                            }
                            stepCount += paths[j].StepCount;
                        }
                    }
                }

                // Fade the opacity of all footsteps
                for (int k = 0; k < pathPool.Count; ++k)
                {
                    var step = pathPool[k];
                    step.LastStepAlpha = firstAlpha;
                    // Each path fades from its last step's alpha down by one thirtieth per step;
                    // example: a 10-step path at 1 ends at about 0.67, and the next path starts
                    // there.
                    firstAlpha = Mathf.Max(0f, firstAlpha - fadePerStep * step.StepCount);
                    step.FirstStepAlpha = firstAlpha;
                }
            }
        }
    }
}
