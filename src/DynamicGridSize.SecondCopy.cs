/*
 * Keeps a GridLayoutGroup's column or row count matched to the size of its own RectTransform,
 * recomputing at Start and whenever the rect's dimensions change. The ContentSizeFitter's settings
 * choose the axis: growing vertically fixes the column count from the width, and growing
 * horizontally fixes the row count from the height. Any other fitter combination leaves the grid
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


[RequireComponent(typeof(GridLayoutGroup))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
public class DynamicGridSize : UIBehaviour {
    private GridLayoutGroup grid;
    private ContentSizeFitter fitter;
    /// <summary>
    /// Set at the end of Awake; until then grid and fitter are unassigned, so CalculateGridSize
    /// returns without doing anything.
    /// </summary>
    private bool initialized;

    protected override void Awake() {
        base.Awake();
        grid = GetComponent<GridLayoutGroup>();
        fitter = GetComponent<ContentSizeFitter>();
        initialized = true;
    }

    protected override void Start() {
        base.Start();
        CalculateGridSize();
    }

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        CalculateGridSize();
    }

    public void CalculateGridSize() {
        if (!initialized) {
            return;
        }

        RectTransform rectTransform = (RectTransform) transform;
        if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize &&
            fitter.horizontalFit == ContentSizeFitter.FitMode.Unconstrained) {
            // Each cell takes cellSize.x plus spacing.x. For example, a width of 500 with cell 100
            // and spacing 20 gives 500 / 120 = 4.16, which is truncated to 4 columns.
            int count = (int) (rectTransform.rect.width / (grid.cellSize.x + grid.spacing.x));
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = count;
        }
        else if (fitter.verticalFit == ContentSizeFitter.FitMode.Unconstrained &&
                 fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) {
            // Same calculation on the vertical axis: a height of 300 with cell 80 and spacing 10
            // gives 3.33, so 3 rows.
            int count = (int) (rectTransform.rect.height / (grid.cellSize.y + grid.spacing.y));
            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = count;
        }
    }
}
