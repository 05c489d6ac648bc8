/*
 * Draws a level's result history as a line graph, with a slider that picks one attempt. SetLevel
 * fetches the player's results for the level and builds one line point per result: x is spread
 * from 0 to 1 and y is the result fraction. It reuses or creates marker objects and moves the
 * slider to the latest attempt. Slider changes call SetCurrentLevelIndex, which writes that
 * attempt's time and percentage into the linked LevelStats. SetLevel must run first, since
 * SetCurrentLevelIndex reads the results and player it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI.Extensions;
using QuateVia.player;
using QuateVia.levels;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class LevelGraph : MonoBehaviour
    {

        public GameObject graphPointPrefab;
        public LevelStats levelStats;
        public RectTransform graphPointsHolder;
        public UILineRenderer lineRenderer;
        public Slider slider;

        private List<ProtoPlayedLevelResult> levelResults;
        private Player player;

        [SerializeField] TextMeshProUGUI tryNum;

        /// <summary>
        /// Index must lie within levelResults; the label is 1-based, so index 0 shows "T1".
        /// </summary>
        public void SetCurrentLevelIndex(int index)
        {
            tryNum.text = "T" + (index + 1);

            ProtoPlayedLevelResult currentResult = levelResults[index];

            ProtoMiniLog lastMiniLog = player.MiniLogs.FindMiniLog(currentResult.timeStamp);

            if (lastMiniLog != null)
            {
                float levelTime = lastMiniLog.GetLevelTime();

                // Minutes are truncated and seconds are rounded, e.g. 125.4 gives 2 and 5.4, shown
                // as "2m 5s".
                levelStats.levelTime.text = string.Format("{0}m {1:0}s", (int) (levelTime / 60), (levelTime % 60));

                levelStats.time = levelTime;
            }
            else
            {
                levelStats.levelTime.text = "N/A";
                levelStats.time = 0;
            }

            // Percentage is taken as a fraction, e.g. 0.834 becomes 83.4 and is rounded to 83.
            int currentResultPercentage = Mathf.RoundToInt(100 * currentResult.Percentage);

            levelStats.percentage = currentResultPercentage;

            levelStats.levelPercentage.text = string.Format("{0}%", currentResultPercentage);
        }

        private void Start()
        {
            slider.onValueChanged.AddListener((value) =>
            {
                // The cast truncates, e.g. 2.7 selects index 2.
                SetCurrentLevelIndex((int)value);
            });
        }

        public void SetLevel(Player player, GameLevel level)
        {
            this.player = player;

            // The slider stays disabled while the graph is rebuilt, and is re-enabled only at the
            // end, so both early returns leave it disabled.
            slider.enabled = false;

            levelResults = player.playedLevels.GetLevelResults(level.FullName);
            if (levelResults == null || levelResults.Count <= 0)
            {
                gameObject.SetActive(false);
              
                return;
            }

            // With one result, its stats are still filled but the graph is hidden, because x = i /
            // (count - 1) would divide zero by zero.
            if (levelResults.Count == 1)
            {
                SetCurrentLevelIndex(0);
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            int playedTimes = levelResults.Count;
            lineRenderer.Points = new Vector2[playedTimes];
            for (int i = 0; i < playedTimes; i++)
            {
                ProtoPlayedLevelResult levelResult = levelResults[i];

                // E.g. 5 results give x = 0, 0.25, 0.5, 0.75, 1.
                float pointX = ((float)i) / (playedTimes - 1);
                lineRenderer.Points[i] = new Vector2(pointX, levelResult.Percentage);



                // Markers are made for every point but the last, so 5 results use 4 markers.
                // Existing children are reused before new ones are created, so repeated calls do
                // not pile up objects.
                if (i < playedTimes - 1)
                {
                    RectTransform pointRectTrans;

                    if (i < graphPointsHolder.childCount)
                    {
                        pointRectTrans = (RectTransform)graphPointsHolder.GetChild(i);

                        pointRectTrans.gameObject.SetActive(true);
                    }
                    else
                    {
                        GameObject pointObj = Instantiate(graphPointPrefab);

                        pointRectTrans = (RectTransform)pointObj.transform;

                        pointRectTrans.SetParent(graphPointsHolder, false);
                    }
                }
            }

            // Hides leftover markers from earlier calls, e.g. 7 earlier results and 5 now leave
            // children 4 to 6 hidden.
            for (int i = levelResults.Count - 1; i < graphPointsHolder.childCount; i++)
            {
                graphPointsHolder.GetChild(i).gameObject.SetActive(false);
            }
            
            // The Points array was filled in place, so the line must be marked dirty to redraw.
            lineRenderer.SetVerticesDirty();

            int lastIndex = levelResults.Count - 1;

            slider.maxValue = lastIndex;
            slider.value = lastIndex;

            // Called directly because setting slider.value to its current value raises no change
            // event.
            SetCurrentLevelIndex(lastIndex);

            slider.enabled = true;
        }
    }
}
