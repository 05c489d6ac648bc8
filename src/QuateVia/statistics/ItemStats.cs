/*
 * Fills one statistics row for a single item: its name, how many trials it was shown, the share
 * answered correctly, and a bar with one colored block per trial. Blocks under the graph transform
 * are reused by index, created when too few exist and hidden when there are extras. Each block's
 * tooltip component receives its trial, its 1-based try number and the shared tooltip object. The
 * row background is tinted from a gradient according to the correct percentage.
 */
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.player;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class ItemStats : MonoBehaviour
    {
        public LevelStats levelStats;
        public RectTransform graph;
        public TextMeshProUGUI itemNameObj;
        public TextMeshProUGUI timesShownObj;
        public TextMeshProUGUI correctPercentageObj;
        public Color correctTrialColor = Color.green;
        public Color wrongTrialColor = Color.red;
        internal int percentage;
        internal int timesShown;
        public Sprite blockSprite;

        /// <summary>
        /// Expects at least one trial, since the percentage divides by the trial count.
        /// </summary>
        public void SetItem(Player player, string item, List<ProtoMiniLogTrial> trials, ItemStatsTooltip tooltipObj, Gradient percentageGradient) {

            this.itemNameObj.text = item;
            int correct = 0;
            for (int i = 0; i < trials.Count; i++)
            {
                ProtoMiniLogTrial trial = trials[i];
                Image img = GetImage(i);
                if (trial.answerWasCorrect)
                {
                    correct++;
                    img.color = correctTrialColor;
                } else
                {
                    img.color = wrongTrialColor;
                }

                ItemTrialTooltip itt = img.GetComponent<ItemTrialTooltip>();
                itt.trial = trial;
                itt.tryNumber = i+1;
                itt.tooltipObj = tooltipObj;
            }
            // Example: 2 correct of 3 trials gives 66.67, rounded to 67.
            this.percentage = Mathf.RoundToInt(100f * correct / trials.Count);
            this.correctPercentageObj.text = string.Format("{0}%", percentage);
            this.timesShown = trials.Count;
            this.timesShownObj.text = "x" + trials.Count;
            // Evaluate takes 0 to 1, while percentage is 0 to 100, so it is scaled down first.
            itemNameObj.transform.parent.GetComponent<Image>().color = percentageGradient.Evaluate(percentage / 100f);
            // Hides blocks left over from an earlier call that had more trials.
            for (int i = trials.Count; i < graph.childCount; i++)
            {
                graph.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Indexes are requested in increasing order, so a new block is appended at exactly this
        /// index; passing false to SetParent keeps its local transform instead of its world
        /// position.
        /// </summary>
        private Image GetImage(int index)
        {
            Image img = null;
            if (index >= graph.childCount)
            {
                GameObject go = new GameObject("ColorBlock");
                img = go.AddComponent<Image>();
                img.type = Image.Type.Sliced;
                img.sprite = blockSprite;
                go.AddComponent<ItemTrialTooltip>();
                go.transform.SetParent(graph, false);

            } else
            {
                Transform t = graph.GetChild(index);
                // Reactivates a block that an earlier call may have hidden.
                t.gameObject.SetActive(true);
                img = t.GetComponent<Image>();
            }
            
            return img;
        }

        #region SORT_BUTTONS

        public void SortByName()
        {

        }

        public void SortByPercentage()
        {
        }

        public void SortByTime()
        {

        }

        #endregion SORT_BUTTONS

    }
}
