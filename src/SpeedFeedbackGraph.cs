/*
 * Draws one word's speed history as a line in its panel, once, on the first call to
 * MakeReadyForDrawing. Points are spread across the width by index over maxDataPoints slots and
 * scaled in height by value over maxValue, so all graphs given the same values share axes.
 */
using QuateVia.adaptation;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class SpeedFeedbackGraph : MonoBehaviour
{
    public SpeedFeedbackScreen.Speed datapoint;
    public string word;
    public float maxValue;
    public int maxDataPoints;
    public Sprite lineTexture;
    private bool ready = false;
    
    public void MakeReadyForDrawing()
    {
        if (ready)
            return;

        ready = true;
        
        GetComponentInChildren<TMP_Text>().text = AdaptationBase.HandleCase(word, PlayerHandler.CurrentPlayer.progress.GetLetterCase());
        
        var speedItems = datapoint.data; 
        // Reverse works in place on the Speed's own data list, so the ready flag above is what
        // keeps a second call from flipping it back.
        speedItems.Reverse(); //Set in to correct order for the graphs
        
        GameObject line =  transform.FindTransformInChildren("Line").gameObject;
        float width = line.transform.parent.GetComponent<RectTransform>().rect.width;
        float height = line.transform.parent.GetComponent<RectTransform>().rect.height;
        // Leaves a margin of 25 units, or 10% when that is smaller; a 300-wide area gives max(275,
        // 270) = 275.
        width = Mathf.Max(width - 25, width*0.9f);
        height = Mathf.Max(height - 25, height*0.9f);
        
        UILineRenderer uiLineRenderer = line.GetComponent<UILineRenderer>();

        Vector2[] drawingPoints = new Vector2[speedItems.Count];
        for (int i = 0; i < speedItems.Count; i++)
        {
            // With maxDataPoints 5, index 2 lands at 2 / 4 = half the width.
            drawingPoints[i] = new Vector2(((float)i / (maxDataPoints - 1f))*width, (speedItems[i] / maxValue)*height);
        }
        uiLineRenderer.sprite = lineTexture;
        uiLineRenderer.Points = drawingPoints;
    }
}
