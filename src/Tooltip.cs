/*
 * Shows one reusable tooltip next to a target RectTransform and lays it out over several frames.
 * ShowTooltip stores the target, text, offset and anchor, makes the container invisible through
 * its CanvasGroup alpha, and enables the component. Update then moves through the phases one per
 * call: place the tooltip on the target's top or bottom edge and set its pivot and arrow, shift it
 * back inside the canvas if it overflows, then make it visible. A move of the target restarts the
 * sequence. The static TooltipActive flag is set on the first layout and cleared by HideTooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Behavior for the tooltip prefab, this will be reused and repositioned.
/// </summary>
public class Tooltip : MonoBehaviour
{
    [SerializeField] GameObject container;

    [Space]
    [SerializeField] TMP_Text tooltipText;
    [SerializeField] RectTransform upperArrow;
    [SerializeField] RectTransform lowerArrow;

    private RectTransform rectTr;

    /// <summary>
    /// Static, so it is shared by every Tooltip instance in the program.
    /// </summary>
    public static bool TooltipActive { get; private set; }


    private enum LayoutPhase
    {
        NO_TOOLTIP,
        INITIAL_LAYOUT,
        ADJUST_LAYOUT,
        DONE
    }

    /// <summary>
    /// Advances by one step per Update. A tooltip therefore becomes visible on the third frame
    /// after ShowTooltip, once both layout passes have run.
    /// </summary>
    private LayoutPhase layoutPhase = LayoutPhase.NO_TOOLTIP;

    private RectTransform targetTransform;

    private Vector3 offset;

    public enum TooltipAnchor
    {
        BelowTargetCenter,
        BelowTargetLeft,
        BelowTargetRight,
        AboveTargetCenter,
        AboveTargetLeft,
        AboveTargetRight
    }

    private TooltipAnchor anchor;

    /// <summary>
    /// Compared against the target each frame so that any movement triggers a fresh layout.
    /// </summary>
    private Vector3 previousKnownPosition;

    private void Awake()
    {
        rectTr = transform as RectTransform;
    }


    public void ShowTooltip(string tooltipText, RectTransform targetTransform, Vector3 offset, TooltipAnchor anchor, bool blockInputOnMobiles)
    {
        // Input blocking is enabled only when the caller asks for it and the app runs on a mobile
        // platform.
        container.GetComponent<EmptyBlockingGraphic>().raycastTarget = blockInputOnMobiles && Application.isMobilePlatform;

        layoutPhase = LayoutPhase.INITIAL_LAYOUT;
        this.targetTransform = targetTransform;
        // Seeding this with the current position keeps Update from treating the first frame as a
        // move.
        this.previousKnownPosition = targetTransform.position;
        this.offset = offset;
        this.anchor = anchor;
        this.tooltipText.text = tooltipText;

        // Alpha is zeroed before activation so the unpositioned first frame is not seen.
        EnableRenderers(false);

        container.SetActive(true);
        gameObject.SetActive(true);
        this.enabled = true;
    }



    /// <summary>
    /// Shared buffer for GetWorldCorners, filled clockwise from bottom-left: 0 bottom-left, 1
    /// top-left, 2 top-right, 3 bottom-right.
    /// </summary>
    private static Vector3[] corners = new Vector3[4];

    private void LayoutTooltip()
    {
        if (layoutPhase == LayoutPhase.INITIAL_LAYOUT)
        {
            TooltipActive = true;

            // Text size and layout are rebuilt first, so rect.width reflects the new text when
            // SetAnchors computes the arrow inset.
            tooltipText.GetComponent<TextRectFitter>().UpdateLayoutSize();

            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTr);

            var cam = default(Camera);
            Canvas canvas = targetTransform.GetComponentInParent<Canvas>();
            if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                cam = canvas.rootCanvas.worldCamera;
            }
            targetTransform.GetWorldCorners(corners);

            Debug.DrawLine(corners[0], corners[1], Color.black, 1f);
            Debug.DrawLine(corners[1], corners[2], Color.red, 1f);
            Debug.DrawLine(corners[2], corners[3], Color.blue, 1f);
            Debug.DrawLine(corners[3], corners[0], Color.green, 1f);

            var targetPosition = targetTransform.position;

            // For a screen-space-camera canvas, the corners are converted to screen points and the
            // target point becomes the rect's centre. For example, corners at (100,50), (100,90)
            // and (300,90) give x = 100 + 200 × 0.5 = 200 and y = 50 + 40 × 0.5 = 70. Without that
            // camera, the target's own world position is used.
            if (cam != null)
            {
                for (int j = 0; j < corners.Length; j++)
                {
                    corners[j] = cam.WorldToScreenPoint(corners[j]);
                }
                targetPosition = new Vector3(corners[0].x + (corners[2].x - corners[1].x) * 0.5f, corners[0].y + (corners[1].y - corners[0].y) * 0.5f, corners[0].z);

                Debug.DrawLine(corners[0], corners[1], Color.black, 1f);
                Debug.DrawLine(corners[1], corners[2], Color.red, 1f);
                Debug.DrawLine(corners[2], corners[3], Color.blue, 1f);
                Debug.DrawLine(corners[3], corners[0], Color.green, 1f);
            }

            // Only y is replaced: the bottom edge for Below anchors and the top edge for Above
            // anchors. The x from above is kept.
            switch (anchor)
            {
                case TooltipAnchor.BelowTargetCenter:
                case TooltipAnchor.BelowTargetLeft:
                case TooltipAnchor.BelowTargetRight:
                    targetPosition.y = corners[0].y;
                    break;
                case TooltipAnchor.AboveTargetCenter:
                case TooltipAnchor.AboveTargetLeft:
                case TooltipAnchor.AboveTargetRight:
                    targetPosition.y = corners[1].y;
                    break;
            }

            SetAnchors(anchor);

            // Set the position of the tooltip such that the anchor is spot on and returned the bounds of the tooltip for the next layout phase
            this.transform.position = targetPosition + offset;

        }
        else if (layoutPhase == LayoutPhase.ADJUST_LAYOUT)
        {
            bool adjust = false;

            Canvas canvas = container.GetComponentInParent<Canvas>();
            var width = canvas.pixelRect.width;
            var height = canvas.pixelRect.height;
            // The tooltip's world-space corners are compared directly with the canvas pixel size,
            // treating positions as pixel coordinates.
            Vector3 min = rectTr.TransformPoint(rectTr.rect.min);
            Vector3 max = rectTr.TransformPoint(rectTr.rect.max);
            Debug.DrawLine(min, max, Color.black, 1f);

            Vector3 newPos = transform.position;

            // Adjust positions of parts, because the tooltip bounds go out of bounds
            if (min.x < 0f)
            {
                newPos.x -= min.x;
                adjust = true;
            }
            else if (max.x > width)
            {
                newPos.x -= max.x - width;
                adjust = true;
            }

            if (min.y < 0f)
            {
                newPos.y -= min.y;
                adjust = true;
            }
            else if (max.y > height)
            {
                newPos.y -= max.y - height;
                adjust = true;
            }

            // Once the tooltip is shifted, both arrows are hidden, since the body no longer sits
            // at the anchor point.
            if (adjust)
            {
                upperArrow.gameObject.SetActive(false);
                lowerArrow.gameObject.SetActive(false);

                transform.position = newPos;
            }
        }

    }


    private void Update()
    {
        // This check also runs after the tooltip is visible. A moving target restarts layout
        // without hiding the tooltip again, because only ShowTooltip zeroes the alpha.
        if (targetTransform != null && previousKnownPosition != targetTransform.position)
        {
            previousKnownPosition = targetTransform.position;
            layoutPhase = LayoutPhase.INITIAL_LAYOUT;
        }

        if (layoutPhase == LayoutPhase.INITIAL_LAYOUT)
        {
            LayoutTooltip();
            layoutPhase = LayoutPhase.ADJUST_LAYOUT;
        }
        else if (layoutPhase == LayoutPhase.ADJUST_LAYOUT)
        {
            LayoutTooltip();
            layoutPhase = LayoutPhase.DONE;
        }
        else if (layoutPhase == LayoutPhase.DONE)
        {
            EnableRenderers(true);
            layoutPhase = LayoutPhase.NO_TOOLTIP;
        }
    }

    private void SetAnchors(TooltipAnchor anchor)
    {
        var width = rectTr.rect.width;
        // The arrow's inset from the side is 10% of the tooltip width, capped at 75. For example,
        // width 400 gives 40 and width 1000 gives 75.
        var shiftArrow = Mathf.Min(75f, width * 0.1f);
        switch (anchor)
        {
            // Above anchors put the pivot on the bottom edge so the tooltip extends upward from
            // the target, and show the lower arrow. Below anchors use the top edge and the upper
            // arrow. Left and right variants move the pivot to 0.175 or 0.825 of the width.
            case TooltipAnchor.AboveTargetCenter:
                upperArrow.gameObject.SetActive(false);
                lowerArrow.gameObject.SetActive(true);
                rectTr.pivot = new Vector2(0.5f, 0f);
                lowerArrow.anchorMin = lowerArrow.anchorMax = new Vector2(0.5f, 0f);
                lowerArrow.anchoredPosition = new Vector2(0f, lowerArrow.anchoredPosition.y);
                break;
            case TooltipAnchor.AboveTargetLeft:
                upperArrow.gameObject.SetActive(false);
                lowerArrow.gameObject.SetActive(true);
                rectTr.pivot = new Vector2(0.175f, 0f);
                lowerArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, shiftArrow, lowerArrow.rect.width);
                break;
            case TooltipAnchor.AboveTargetRight:
                upperArrow.gameObject.SetActive(false);
                lowerArrow.gameObject.SetActive(true);
                rectTr.pivot = new Vector2(0.825f, 0f);
                lowerArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, shiftArrow, lowerArrow.rect.width);
                break;
            case TooltipAnchor.BelowTargetCenter:
                upperArrow.gameObject.SetActive(true);
                lowerArrow.gameObject.SetActive(false);
                rectTr.pivot = new Vector2(0.5f, 1f);
                upperArrow.anchorMin = upperArrow.anchorMax = new Vector2(0.5f, 1f);
                upperArrow.anchoredPosition = new Vector2(0f, upperArrow.anchoredPosition.y);
                break;
            case TooltipAnchor.BelowTargetLeft:
                upperArrow.gameObject.SetActive(true);
                lowerArrow.gameObject.SetActive(false);
                rectTr.pivot = new Vector2(0.175f, 1f);
                upperArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, shiftArrow, upperArrow.rect.width);
                break;
            case TooltipAnchor.BelowTargetRight:
                upperArrow.gameObject.SetActive(true);
                lowerArrow.gameObject.SetActive(false);
                rectTr.pivot = new Vector2(0.825f, 1f);
                upperArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, shiftArrow, upperArrow.rect.width);
                break;
        }

    }

    public void HideTooltip()
    {
        container.SetActive(false);
        gameObject.SetActive(false);
        TooltipActive = false;
        // Disabling the component stops Update, so no layout runs until ShowTooltip enables it
        // again.
        this.enabled = false;
    }

    private void EnableRenderers(bool enabled)
    {
        // Visibility is switched through the CanvasGroup alpha rather than deactivation, so the
        // hierarchy stays active while layout measures it.
        float alpha = enabled ? 1f : 0f;
        container.GetComponent<CanvasGroup>().alpha = alpha;
    }

}
