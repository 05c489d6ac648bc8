using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Draws a GraphData in a stat row of the expanded player card: one marker (a dot, or a bar
    /// that grows from the bottom) a point, placed by its date between the graph's first and last
    /// day and by its value against yMax. Clicking a marker shows the point's extra info.
    /// </summary>
    public class GraphRowBehaviour : MonoBehaviour
    {
        public RectTransform graphArea;
        public RectTransform markerPrefab;
        public LayoutElement layoutElement;
        public TMP_Text yNameText;
        public GameObject tooltip;
        public TMP_Text tooltipText;
        public float baseHeight = 200f;

        private readonly List<RectTransform> markers = new List<RectTransform>();

        /// <summary>
        /// height scales the row's preferred height: 1 is baseHeight.
        /// </summary>
        public void PopulateWithGraph(GraphData graph, float height)
        {
            HideTooltip();
            foreach (var marker in markers)
            {
                if (marker != null)
                    Destroy(marker.gameObject);
            }
            markers.Clear();

            if (layoutElement != null)
                layoutElement.preferredHeight = baseHeight * height;
            if (yNameText != null)
                yNameText.text = graph.yName;
            if (graphArea == null || markerPrefab == null)
                return;

            float width = graphArea.rect.width;
            float areaHeight = graphArea.rect.height;
            double days = (graph.endDate - graph.startDate).TotalDays;
            float barWidth = graph.graphPoints.Count > 0 ? width / graph.graphPoints.Count : width;
            foreach (GraphData.GraphPoint point in graph.graphPoints)
            {
                // A graph of one day puts its point in the middle.
                float x = days > 0 ? (float)((point.date - graph.startDate).TotalDays / days) : 0.5f;
                float y = graph.yMax > 0 ? Mathf.Clamp01(point.y / graph.yMax) : 0f;

                RectTransform marker = Instantiate(markerPrefab, graphArea, false);
                marker.anchorMin = Vector2.zero;
                marker.anchorMax = Vector2.zero;
                if (graph.graphType == GraphData.GraphType.bars)
                {
                    marker.pivot = new Vector2(0.5f, 0f);
                    marker.anchoredPosition = new Vector2(x * width, 0f);
                    marker.sizeDelta = new Vector2(barWidth * 0.8f, y * areaHeight);
                }
                else
                {
                    marker.anchoredPosition = new Vector2(x * width, y * areaHeight);
                }

                string info = string.IsNullOrEmpty(point.extraInfo) ? point.y.ToString("0.#") : point.extraInfo;
                Button button = marker.GetComponent<Button>();
                if (button != null)
                    button.onClick.AddListener(() => ShowTooltip(point.date.ToString("dd.MM.yyyy") + ": " + info));
                markers.Add(marker);
            }
        }

        private void ShowTooltip(string text)
        {
            if (tooltip == null)
                return;
            if (tooltipText != null)
                tooltipText.text = text;
            tooltip.SetActive(true);
        }

        public void HideTooltip()
        {
            if (tooltip != null)
                tooltip.SetActive(false);
        }
    }
}
