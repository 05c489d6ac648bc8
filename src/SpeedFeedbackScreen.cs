/*
 * Builds a scrolling grid of per-word speed graphs from the player's fluency logs, and starts the
 * next module on exit. LoadLogs walks the logs newest first, keeping, for each lower-cased target
 * answered correctly, up to maxDataPoints speeds taken as the reciprocal of selectable time. The
 * results go into static fields that CanShow and Start both read. Start sizes the grid and creates
 * a panel for each word with more than one sample, and every graph uses the largest speed as its
 * top. Update then draws only the panels near the scroll position.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SpeedFeedbackScreen : GameModule
{   
    /// <summary>
    /// Caps the samples kept per word and is also the number of x slots each graph spans.
    /// </summary>
    private static int maxDataPoints = EkapeliAlkuFluencyAdaptation.HowManyTimesToAskSyllable;
    /// <summary>
    /// Keyed by lower-cased target; order keeps words in first-seen order, which is newest first
    /// because logs are scanned from the end.
    /// </summary>
    private static Dictionary<string, Speed> datapoints; 
    private static List<string> order; 
    
    public Sprite lineTexture;
    public GameObject panelPrefab;
    public GameObject graphs;
    public ScrollRect scrollRect;
    private float graphAreaWidth = 0;
    private float graphAreaHeight = 0;
    private float xCount = 3.5f;
    private List<SpeedFeedbackGraph> graphElements = new List<SpeedFeedbackGraph>();

    public class Speed
    {
        public string name;
        public List<float> data = new List<float>();
    }

    /// <summary>
    /// Reloads the logs, then requires at least one word with 4 or more samples.
    /// </summary>
    public static bool CanShow()
    {
        LoadLogs();
        if (datapoints.Count < 1)
            return false;

        int maxPointsInDatapoints = 0;
        foreach (KeyValuePair<string, Speed> item in datapoints)
        {
            maxPointsInDatapoints = Math.Max(maxPointsInDatapoints, item.Value.data.Count);    
        }

        if (maxPointsInDatapoints < 4)
            return false;
        
        return true;
    }
    
    private static void LoadLogs()
    {
        datapoints = new Dictionary<string, Speed>();
            
        List<ProtoMiniLog> minilogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
        order = new List<string>();
        if (minilogs != null && minilogs.Count > 0)
        {
            // Scanning the last log and its last trial first means the samples kept per word are
            // the newest ones.
            for (int i = minilogs.Count - 1; i >= 0; i--) 
            {
                ProtoMiniLog minilog = minilogs[i];
                if (minilog.levelName.StartsWith("Fluency"))
                {
                    for (int j = minilog.trials.Count - 1; j >= 0; j--)
                    {
                        ProtoMiniLogTrial trial = minilog.trials[j];
                        if (trial.answerWasCorrect)
                        {
                            Speed speed;
                            string lowerInvariantTarger = trial.target.ToLowerInvariant();
                            if (!datapoints.TryGetValue(lowerInvariantTarger, out speed))
                            {
                                speed = new Speed();
                                speed.name = lowerInvariantTarger;
                                datapoints[lowerInvariantTarger] = speed;
                                order.Add(lowerInvariantTarger);
                            }

                            // Times of 0.2 or less are dropped, so a word can be in the dictionary
                            // with no samples; a time of 0.5 gives a speed of 1 / 0.5 = 2.
                            if (speed.data.Count < maxDataPoints && trial.trialSelectableTime > 0.2f)
                            {
                                speed.data.Add(1f/trial.trialSelectableTime);
                            }
                        }
                    }
                }                    
            }
        }
    }

    private void Start()
    {
        LoadLogs();
        if (datapoints.Count == 0)
        {
            order = new List<string>();
            for (int i = 0; i < 500; i++)
            {
                Speed speed = new Speed();
                speed.name = "a "+i;
                for (int j = UnityEngine.Random.Range(0, maxDataPoints), c = 0; c < j; c++)
                {
                    speed.data.Add(UnityEngine.Random.Range(0, 7));  
                }
                datapoints[speed.name] = speed;
                order.Add(speed.name);
            }
        }

        if (datapoints.Count > 0)
        {
            float minY = 0;
            // maxY starts at 0 and becomes the largest speed across all words, so every graph is
            // drawn on the same vertical scale.
            float maxY = 0;

            foreach (KeyValuePair<string, Speed> item in datapoints)
            {
                List<float> speedItems = item.Value.data;
                for (int i = 0; i < speedItems.Count; i++)
                {
                    if (speedItems[i] > maxY)
                        maxY = speedItems[i];
                    if (speedItems[i] < minY)
                        minY = speedItems[i];
                }
            }
            
            // Forces layout so the rect sizes read next match the current canvas.
            Canvas.ForceUpdateCanvases();
            
            // Width is read from the parent of graphs, height from graphs itself.
            graphAreaWidth = graphs.transform.parent.GetComponent<RectTransform>().rect.width;
            graphAreaHeight = graphs.transform.GetComponent<RectTransform>().rect.height;

            var layout = graphs.GetComponent<GridLayoutGroup>();
            int yCountPerRow = 2;
            // Cells fit 3.5 columns and 2 rows; a 700-wide area gives 700 / 3.5 = 200-wide cells.
            layout.cellSize = new Vector2(graphAreaWidth / xCount, graphAreaHeight/yCountPerRow);

            // Clears panels already in the grid, going backwards so child indices stay valid;
            // Destroy takes effect at the end of the frame.
            for (int i = graphs.transform.childCount - 1; i >= 0; --i)
            {
                GameObject.Destroy(graphs.transform.GetChild(i).gameObject);
            }
            
            foreach (string item in order)
            {
                Speed speed = datapoints[item];
                List<float> speedItems = speed.data;
                if (speedItems.Count <= 1) //Skip words with only one datapoint
                    continue;
                
                var panel = GameObject.Instantiate(panelPrefab);
                panel.GetComponent<LayoutElement>().preferredWidth = graphAreaWidth/xCount;
                panel.GetComponent<LayoutElement>().preferredHeight = graphAreaHeight/yCountPerRow;
                // Passing false keeps the prefab's local values instead of its world position.
                panel.transform.SetParent(graphs.transform,false);

                SpeedFeedbackGraph speedFeedbackGraph = panel.GetComponent<SpeedFeedbackGraph>();
                speedFeedbackGraph.datapoint = speed;
                speedFeedbackGraph.word = item;
                speedFeedbackGraph.maxDataPoints = maxDataPoints;
                speedFeedbackGraph.maxValue = maxY;
                speedFeedbackGraph.lineTexture = lineTexture;
                graphElements.Add(speedFeedbackGraph);
            }
        }
        
        // Reversing turns the newest-first order into oldest-first, and the panels are reordered
        // to match so each index maps to its grid position.
        graphElements.Reverse();
        foreach (SpeedFeedbackGraph graphElement in graphElements)
        {
            graphElement.transform.SetAsLastSibling();
        }
        
        if (graphElements.Count <= 6)
        {
            scrollRect.horizontalScrollbar.gameObject.SetActive(false);
            scrollRect.enabled = false;
        }
        
        Canvas.ForceUpdateCanvases();
    }

    private void CheckVisibility()
    {
        float elements = (float) graphElements.Count;
        // Maps the normalized scroll to a column step; 20 panels make ceil(20 / 2) = 10 columns,
        // and 10 - floor(3.5) = 7 scrollable steps, so each step is 1/7 of the scroll range.
        float perElementPosition = 1f/(Mathf.CeilToInt(elements/2f)-Mathf.FloorToInt(xCount));
        
        // Starts two columns before the scrolled-to one and spans ceil(3.5) + 3 = 7 columns; at
        // scroll 0.5 with 1/7 steps, i = 3 - 2 = 1, which covers columns 1 to 7.
        int i = (int)(scrollRect.horizontalNormalizedPosition/perElementPosition) - 2;
        int end = i + Mathf.CeilToInt(xCount) + 3;
        for (; i < end; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                // Column i holds indices 2i and 2i + 1, and indices out of range are skipped.
                int index = i*2+j;
                if (index >= 0 && index < graphElements.Count)
                {
                    // Later calls return at once through the ready flag, so repeating this every
                    // frame costs little.
                    graphElements[index].MakeReadyForDrawing();   
                }
            }
        }
    }
    
    /// <summary>
    /// Runs every frame so panels are drawn as they scroll into range.
    /// </summary>
    private void Update()
    {
        CheckVisibility();
    }

    public override bool ExitModule()
    {
        GameHandler.Instance.StartNextModule();
        return true;
    }
}
