/*
 * Recomputes a fixed-column GridLayoutGroup whenever its RectTransform size changes in play mode.
 * Starting from maxColumns, it divides the parent's width, less padding and spacing, into equal
 * cells. It drops a column while a cell is physically smaller than cellSizeMinLimitCM or narrower
 * than cellMinWidthPercentage of the screen, stopping at minColumns. If that leaves maxColumns - 1
 * columns with cells wider than cellMaxWidthPercentage of the screen, one column is added back.
 * Cell height follows the maxCellSize aspect, and both sides are capped at maxCellSize.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Rearranges the GridLayoutGroup to have as many columns as possible. When possible cell sizes max at cellSize.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.GridLayoutGroup))]
public class GridColumnResizer : UIBehaviour
{
    [SerializeField]
    private Vector2 maxCellSize = new Vector2(100, 100);

    [SerializeField]
    private int minColumns = 2;

#pragma warning disable 0414
    [SerializeField]
    private int maxColumns = 5;

    [SerializeField]
    private float cellSizeMinLimitCM = 5;

    [Space]
    [SerializeField]
    [Range(0f, 1f)]
    private float cellMinWidthPercentage;

    [SerializeField]
    [Range(0f, 1f)]
    private float cellMaxWidthPercentage = 1;
#pragma warning restore 0414

    private float cellAspect;

    private RectTransform rectTr;
    private RectTransform parentTr;
    private GridLayoutGroup layout;
    private Canvas parentCanvas;

    protected override void Awake()
    {
        base.Awake();

        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }

        // Only FixedColumnCount grids are handled, since the resize works by writing
        // constraintCount; any other constraint disables the component.
        if (layout.constraint != GridLayoutGroup.Constraint.FixedColumnCount)
        {
            Debug.LogError("Grid constraint should be fixed columns!");
            enabled = false;
            return;
        }

        // The width-to-height ratio comes from maxCellSize, and height is width / cellAspect;
        // because the cap uses the same ratio, capping both sides keeps the aspect.
        cellAspect = maxCellSize.x / maxCellSize.y;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        if (!Application.isPlaying)
            return;

        base.OnRectTransformDimensionsChange();

        Vector2 screenSize = new Vector2(Screen.width, Screen.height);

        if (rectTr == null)
        {
            rectTr = GetComponent<RectTransform>();
            parentTr = rectTr.parent as RectTransform;
        }
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }
        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }

        bool clear = false;
        layout.constraintCount = maxColumns;
        float cellWidth = layout.cellSize.x;

        float parentWidth;
        float dpi = ScreenDPI.DPI;

        do
        {
            parentWidth = parentTr.rect.width;

            // A parent narrower than both maxCellSize sides leaves cellSize unchanged, though
            // constraintCount has already been set to maxColumns.
            if (parentWidth < maxCellSize.x && parentWidth < maxCellSize.y)
            {
                return;
            }

            parentWidth -= layout.padding.left;
            parentWidth -= layout.padding.right;

            // Here, n columns have n - 1 gaps between them.
            parentWidth -= (layout.constraintCount - 1)*layout.spacing.x;

            cellWidth = parentWidth/layout.constraintCount;
            clear = true;

            // The count is never reduced below minColumns, which also bounds the loop; without a
            // canvas, the first pass is accepted.
            if (parentCanvas != null && layout.constraintCount > minColumns)
            {
                // The larger cell side in canvas units, times scaleFactor for pixels, divided by
                // dpi for inches. Example: parent 1000, padding 10 + 10, spacing 20 and 5 columns
                // gives (980 - 80) / 5 = 180, about 4.76 cm at factor 1 and 96 dpi. That is under
                // 5, so 4 columns are tried: (980 - 60) / 4 = 230, about 6.09 cm, which is kept.
                float cellSizeCm = Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor / dpi * ComponentDPIScaler.INCH_TO_CM;
                float cellWidthPx = Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor;
                if (cellSizeCm < cellSizeMinLimitCM)
                {
                    clear = false;
                    --layout.constraintCount;
                }
                else if (cellWidthPx < cellMinWidthPercentage * screenSize.x)
                {
                    clear = false;
                    --layout.constraintCount;
                }
            }
        } while (!clear);

        // Only the case of exactly one removed column is reconsidered for adding a column back.
        if (parentCanvas != null && layout.constraintCount == maxColumns - 1)
        {
            float cellWidthPx = Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor;

            if (cellWidthPx > cellMaxWidthPercentage * screenSize.x)
            {
                ++layout.constraintCount;
                cellWidth = parentWidth / layout.constraintCount;
            }
        }

        Vector2 _cellSize = new Vector2(cellWidth, cellWidth / cellAspect);
        _cellSize.x = Mathf.Min(_cellSize.x, maxCellSize.x);
        _cellSize.y = Mathf.Min(_cellSize.y, maxCellSize.y);

        layout.cellSize = _cellSize;
    }
}
