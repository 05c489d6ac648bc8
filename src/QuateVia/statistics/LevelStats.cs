/*
 * Fills one statistics row for a level: its name, how often it was tried, and a tint for passed or
 * not. It then hands the player and level to its LevelGraph, which fills the time and percentage
 * fields and values.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.levels;

namespace QuateVia.statistics
{
    public class LevelStats : MonoBehaviour
    {
        [HideInInspector]
        public int index;

        public LevelGraph graph;

        public TextMeshProUGUI levelName;
        public TextMeshProUGUI timesPlayed;
        public TextMeshProUGUI levelTime;
        public TextMeshProUGUI levelPercentage;

        public Color passedTint;
        public Color notPassedTint;

        internal int played;
        internal int percentage;
        internal float time;

        public void SetLevel(Player player, GameLevel level)
        {
            levelName.text = level.LevelName;
            // These start as "N/A" and zero, and stay that way when the graph finds no results,
            // since it then returns without filling them.
            levelTime.text = "N/A";
            levelPercentage.text = "N/A";
            time = 0f;
            percentage = 0;

            played = player.playedLevels.GetTimesTried(level.FullName);

            if (played > 0)
            {
                timesPlayed.text = "x" + played;
                timesPlayed.gameObject.SetActive(true);
            }
            else
            {
                // A count of zero hides the label instead of showing "x0".
                timesPlayed.gameObject.SetActive(false);
            }

            if (player.playedLevels.IsPassed(level))
            {
                // Expects an Image on this same object.
                GetComponent<Image>().color = passedTint;
            }
            else
            {
                GetComponent<Image>().color = notPassedTint;
            }

            graph.SetLevel(player, level);
        }
    }
}
