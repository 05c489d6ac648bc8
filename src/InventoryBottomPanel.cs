/*
 * Resizes this panel once in Start. Its height becomes the buttons panel's scaled height plus
 * padding, and its width matches the parent's full width.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryBottomPanel : UIBehaviour
{
    new RectTransform transform;

    RectTransform parent;

    public RectTransform buttonsPanel;
    public float padding = 0;

    protected override void Start()
    {
        base.OnRectTransformDimensionsChange();

        // With no buttons panel set, the panel keeps its authored size.
        if (buttonsPanel == null)
            return;

        if (transform == null)
        {
            // The parent must be a RectTransform, since its width is read below.
            transform = GetComponent<RectTransform>();
            parent = transform.parent as RectTransform;
        }


        // Example: a buttons panel 80 high at a y scale of 1.5, with padding 10, gives a height of
        // 130.
        float height = buttonsPanel.rect.height * buttonsPanel.transform.localScale.y + padding;

        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
    }
}
