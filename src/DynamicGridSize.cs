/*
 * Keeps a GridLayoutGroup's fixed column or row count equal to how many cells fit in its rect,
 * recalculating at Start and whenever the rect's size changes. The ContentSizeFitter decides the
 * axis: a preferred height with a free width fixes the column count from the width, and a
 * preferred width with a free height fixes the row count from the height. Any other fitter setup
 * leaves the grid untouched.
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
        // Skips calls made before Awake has cached grid and fitter, which would otherwise
        // dereference null fields.
        if (!initialized)
            return;

        RectTransform rt = (RectTransform) transform;
        if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize && fitter.horizontalFit == ContentSizeFitter.FitMode.Unconstrained) {
            // Example: a width of 500 with 100-wide cells and spacing of 20 gives (int)(500 / 120)
            // = 4 columns; spacing is counted for every cell, and the cast rounds down.
            int gridSize = (int)(rt.rect.width / (grid.cellSize.x + grid.spacing.x));
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = gridSize;
        } else if (fitter.verticalFit == ContentSizeFitter.FitMode.Unconstrained && fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) {
            int gridSize = (int)(rt.rect.height / (grid.cellSize.y + grid.spacing.y));
            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = gridSize;
        } else {
            return;
        }
    }
}
