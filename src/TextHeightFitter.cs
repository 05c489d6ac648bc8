/*
 * Each frame sets the layout's preferred height to the text's preferred height plus 2, capped at
 * maxHeight but never below minHeight; for example text of 700 gives 600.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextHeightFitter : MonoBehaviour
{
    public TextMeshProUGUI tmp;
    public LayoutElement layoutElement;
    public float maxHeight = 600f;

    void Update()
    {
        UpdateLayoutSize();
    }

    private void UpdateLayoutSize()
    {
        float textHeight = Mathf.Min(maxHeight, tmp.preferredHeight + 2);
        layoutElement.preferredHeight = Mathf.Max(layoutElement.minHeight, textHeight);
    }
}
