/*
 * Opens the stars level selector's statistics view for the stream assigned to this component.
 */
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.stars
{
    public class StreamStatsButton : MonoBehaviour
    {
        public GameLevelStream stream;

        public void ShowStreamStats()
        {
            GameModule.FindModule<StarsLevelSelector>().ShowStreamStats(stream);
        }
    }
}
