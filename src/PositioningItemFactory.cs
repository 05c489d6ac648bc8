using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using QuateVia.adaptation;
using QuateVia.game;

using QuateVia;
using QuateVia.ingame;


/// <summary>
/// Base item factory for factories that handle positioning of items (instead of the trial data having those positions).
/// </summary>
[System.Serializable]
public abstract class PositioningItemFactory : ItemFactory {


    /// <summary>
    /// More items than this always trigger the grid search, even when no column limit is set.
    /// </summary>
    protected const int DEFAULT_MAX_COLUMNS = 5;
    // Use these values for application area:
    protected const float DEFAULT_ITEM_AREA_X = -0.9f;
    protected const float DEFAULT_ITEM_AREA_WIDTH = 1.8f;
    // Higher number: higher area:
    protected const float DEFAULT_ITEM_AREA_Y = -0.99f;
    protected const float DEFAULT_ITEM_AREA_HEIGHT = 1.7f;
    protected const float DEFAULT_ITEM_WIDTH = 0.36f;

    public LayoutParameter lastLayout;

    [Header("PositioningItemFactory")]
    public LayoutOrientation overridingOrientation;
    public int overridingColumnCount;
    public int overridingRowCount;
    public float overridingItemSize;

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener) {
        return this.GenerateTrial(activeTrial, this.lastLayout, eventListener, removeItemListener);
    }

    public abstract List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener);

    public List<BaseTrialObject> GenerateLineTrial(Trial activeTrial, int columnCount, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener = null, bool customLayout = false) {
        LayoutParameter layout = new LayoutParameter();
        layout.orientation = this.overridingOrientation;
        // A zero override means the value given by the caller is used, and zero rows means no row
        // limit.
        layout.maxColumns = this.overridingColumnCount == 0 ? columnCount : this.overridingColumnCount;
        layout.maxRows = this.overridingRowCount == 0 ? 0 : this.overridingRowCount;
        layout.customLayout = customLayout;
        return this.GenerateTrial(activeTrial, layout, eventListener, removeItemListener);
    }

    public abstract BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0f, float y = 0f, float speedX = 0f, float speedY = 0f);

    public override BaseTrialObject CreateItem(TrialItem item) {
        // Sizes below 0.01 count as unset and fall back to the default width.
        float itemSize = this.overridingItemSize < 0.01f ? DEFAULT_ITEM_WIDTH : this.overridingItemSize;
        return CreateItem(item, itemSize);
    }

    public BaseTrialObject CreateItem(TrialItem item, float size) {
        return this.CreateItem(size, item, item != null ? item.RichText : null, true, 0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Places the given items using layout information.
    /// NOTE: This is essentially a wrapper for <code>PositionItems</code> that extracts item data from TrialObjects and applies the sizes and positions
    /// returned by that method.
    /// </summary>
    /// <param name="itemObjects">Items to position</param>
    /// <param name="defaultItemSize">The size used if no larger size is possible for this trial.</param>
    /// <param name="itemAreaWidth">The width of the area for all items. Internal default used otherwise.</param>
    /// <param name="itemAreaHeight">The height of the area for all items. Internal default used otherwise.</param>
    public void PlaceItems(List<BaseTrialObject> itemObjects, LayoutParameter layout, float defaultItemSize = 0f, float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT) {
        // Positions are worked out on the TrialItems and then copied back to their objects in the
        // same order.
        List<TrialItem> placeItems = new List<TrialItem>(itemObjects.Count);
        for (int i = 0; i < itemObjects.Count; ++i) {
            placeItems.Add(itemObjects[i].Item);
        }
        float itemSize = this.PlaceItems(placeItems, layout, defaultItemSize, itemAreaX, itemAreaY, itemAreaWidth, itemAreaHeight);

        for (int t = 0; t < itemObjects.Count; ++t) {
            BaseTrialObject itemObject = itemObjects[t];
            TrialItem item = placeItems[t]; // set new positions
            itemObject.Item = item;
            if (!layout.customLayout)
                this.PositionAndScaleItem(itemObject.gameObject, item.logicalPosition, itemSize);
        }
    }


    /// <summary>
    /// Positions and scales an individual item. The scale of the item is scalable using itemSize value: Larger size within the same position
    /// means that the item is scaled to be larger, possibly overlapping neighbouring items (if any).
    /// </summary>
    /// <param name="tempItem"></param>
    /// <param name="position"></param>
    /// <param name="itemSize"></param>
    protected void PositionAndScaleItem(GameObject tempItem, Vector2 position, float itemSize) {
        // Sprite items are scaled by their on-screen width and are never moved here; only
        // non-sprite items get a position.
        var spriteRenderer = tempItem.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null) {

            var spriteBounds = new Bounds();

            if (spriteRenderer.sprite != null) {
                spriteBounds = spriteRenderer.sprite.bounds;
            }
            else {
                // could be a root object to a group of sprites/models, so encapsulate the entire content to get the bounds of the whole group
                var childSprites = spriteRenderer.GetComponentsInChildren<SpriteRenderer>();
                foreach (var s in childSprites) {
                    if (s.sprite != null) {
                        var sb = s.sprite.bounds;
                        spriteBounds.Encapsulate(sb);
                    }
                }
            }

            var screenLeftCorner = Camera.main.WorldToScreenPoint(
                new Vector3(spriteBounds.min.x, spriteBounds.max.y, 0f));
            var screenRightCorner = Camera.main.WorldToScreenPoint(
                new Vector3(spriteBounds.max.x, spriteBounds.min.y, 0f));

            float screenWidth = Mathf.Abs(screenRightCorner.x - screenLeftCorner.x);

            // The on-screen width is turned into a share of half the screen width, matching
            // logical units that run from -1 to 1.
            float screenRatioWidth = screenWidth / Screen.width * 2f;
            float scaleChange = itemSize / screenRatioWidth;
            tempItem.transform.localScale = new Vector3(scaleChange, scaleChange, scaleChange);
            return;
        }

        float logicWidth = tempItem.GetLogicalWidth();

        // The current scale is multiplied, so a second call on an unreset object compounds the
        // scale.
        float itemWidthMultiplier = itemSize / logicWidth;
        Vector3 scale = tempItem.transform.localScale;
        tempItem.transform.localScale = new Vector3(scale.x * itemWidthMultiplier, scale.y * itemWidthMultiplier, scale.z * itemWidthMultiplier);


        tempItem.SetLogicalPosition(position.x, position.y);
    }

    /// <summary>
    /// Places the given items on-screen, calculates the optimal dimensions and layout orientation to show a grid of N items.
    /// NOTE: TrialData's TrialItem.logicalPosition values are set to proper positions even if CreateItem is used for generating
    /// the trials' items.
    /// </summary>
    /// <param name="placeItems"></param>
    /// <param name="maxColumns">The maximum amount of columns. Value of less than 1 makes the positioner attempt to find the optimal layout</param>
    /// <param name="defaultItemSize">The size used if no larger size is possible for this trial.</param>
    /// <param name="itemAreaWidth">The width of the area for all items. Internal default used otherwise.</param>
    /// <param name="itemAreaHeight">The height of the area for all items. Internal default used otherwise.</param>
    /// <returns>Item size multiplier</returns>
    public float PlaceItems(List<TrialItem> placeItems, LayoutParameter layout, float defaultItemSize = 0f, float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT) {

        // Values below 0.01 count as unset.
        if (defaultItemSize < 0.01f) {
            defaultItemSize = this.overridingItemSize < 0.01f ? DEFAULT_ITEM_WIDTH : this.overridingItemSize;
        }

        int itemCount = placeItems.Count;
        float screenAspect = Camera.main.aspect; // width (normally 1.77777)

        // width of each item (it's a square)
        float itemSize = defaultItemSize;

        // Default values used when item count is suitable
        int maxColumns = Mathf.Min(itemCount, 10);

        // number of columns to allow
        if (layout.maxColumns > 0) {
            if (Game.IsDebugBuild) {
                Debug.Log("Columns limited to " + layout.maxColumns + " by module");
            }
            maxColumns = Mathf.Min(layout.maxColumns, itemCount);
        }

        int columns = itemCount;
        int rows = 1;

        // by testing how high maxRows can go (or at well, how many items will fit vertically)
        int checkMaxRows = 10;
        if (layout.maxRows > 0) {
            if (Game.IsDebugBuild) {
                Debug.Log("Rows limited to " + layout.maxRows + " by module");
            }
            checkMaxRows = System.Math.Min(layout.maxRows, checkMaxRows);
        }

        // Unity defines FOV as vertical, so horizontal height is also used
        float itemAreaHeightAspected = itemAreaHeight / Camera.main.aspect; 
        // With 5 items or fewer and no tighter column limit, all items go in one row at the
        // default size.
        if (itemCount > DEFAULT_MAX_COLUMNS || maxColumns < itemCount) {
            // Test first the biggest item size for all columns going evenly
            float biggestCalcSize = 0f;

            bool foundFittingItemsPerLine_hor = false;
            Vector2 fittedItemsPerLine_hor = Vector2.zero;
            for (int testColumns = 1; testColumns <= maxColumns; ++testColumns) {
                biggestCalcSize = Mathf.Min(defaultItemSize, itemAreaWidth / testColumns);
                // max item areas
                int checkMinRows = (int)Mathf.Max(1, testColumns / screenAspect); // make this a square, visually
                checkMinRows = Mathf.Clamp(checkMinRows, 0, checkMaxRows);
                if (testColumns * checkMinRows >= itemCount) {
                    fittedItemsPerLine_hor = new Vector2(testColumns, checkMinRows);
                    foundFittingItemsPerLine_hor = true;
                    break;
                }
            }
            if (!foundFittingItemsPerLine_hor) {
                // did not find a suitable layout.
                int rowsCount = Mathf.CeilToInt(itemCount / (float)maxColumns);
                rowsCount = Mathf.Clamp(rowsCount, 0, checkMaxRows);
                fittedItemsPerLine_hor = new Vector2(maxColumns, rowsCount);
            }

            float biggestCalcSizeVert = 0f;
            bool foundFittingItemsPerLine_ver = false;
            Vector2 fittedItemsPerLine_ver = Vector2.zero;
            for (int testRows = 1; testRows <= checkMaxRows; ++testRows) {
                biggestCalcSizeVert = Mathf.Min(defaultItemSize, itemAreaHeightAspected / testRows);
                // max item areas
                int checkMinColumns = (int)Mathf.Max(1, testRows * screenAspect); // make this a square, visually
                checkMinColumns = Mathf.Clamp(checkMinColumns, 0, maxColumns);

                if (checkMinColumns * testRows >= itemCount) {
                    fittedItemsPerLine_ver = new Vector2(checkMinColumns, testRows);
                    foundFittingItemsPerLine_ver = true;
                    break;
                }
            }
            if (!foundFittingItemsPerLine_ver) {
                // did not find a suitable layout.
                int colCount = Mathf.CeilToInt(itemCount / (float)checkMaxRows);
                colCount = Mathf.Clamp(colCount, 0, maxColumns);
                fittedItemsPerLine_ver = new Vector2(colCount, checkMaxRows);
            }

            bool useLineLength;
            if (layout.orientation == LayoutOrientation.AUTOMATIC) {
                // AUTOMATIC picks whichever direction allows the bigger items, and horizontal wins a
                // tie.
                useLineLength = biggestCalcSize >= biggestCalcSizeVert;
            }
            else {
                useLineLength = layout.orientation == LayoutOrientation.HORIZONTAL;
            }

            if (useLineLength) {
                columns = (int)fittedItemsPerLine_hor.x;
                rows = (int)fittedItemsPerLine_hor.y;

                // Rows are added when the row limit left too few cells for all items.
                if (rows * columns < itemCount) {
                    int prevRows = rows;
                    rows = Mathf.CeilToInt(itemCount / (float)columns); // add item with extra rows
                    Debug.LogWarning("Unable to fit " + itemCount + " items to [" + columns + "x" + prevRows + "] grid. Using " + rows + " rows instead.");
                }

                itemSize = biggestCalcSize;
            }
            else {
                columns = (int)fittedItemsPerLine_ver.x;
                rows = (int)fittedItemsPerLine_ver.y;

                if (rows * columns < itemCount) {
                    int prevColumns = columns;
                    columns = Mathf.CeilToInt(itemCount / (float)rows); // add item with extra columns
                    Debug.LogWarning("Unable to fit " + itemCount + " items to [" + prevColumns + "x" + rows + "] grid. Using " + columns + " columns instead.");
                }

                itemSize = biggestCalcSizeVert;
            }

        }

        // Rows are recomputed from the final column count, so an empty trailing row is dropped.
        rows = (int)Mathf.Ceil(itemCount / (float)columns);

        int itemsCoveringRow = rows * columns;

        // The item width is multiplied by the aspect to get its height in logical units.
        float itemWidthMultiplier = itemSize * screenAspect;

        float cellWidth = Mathf.Min(itemAreaWidth / columns, itemSize);
        float cellHeight = Mathf.Min(itemAreaHeight / rows, itemWidthMultiplier);

        float currentHeight = cellHeight * rows;

        float y = 0f;
        // A single row stays at y 0 and is not placed inside the item area.
        if (rows > 1) {
            y = itemAreaY + itemAreaHeight * 0.5f - (currentHeight * 0.5f) + (cellHeight * 0.5f);
        }

        // Empty cells are split between the first row (the half rounded down) and the last row
        // (the half rounded up). For example, 7 items in a 4x2 grid give 4 and 3.
        int itemDecreaser = itemsCoveringRow - itemCount;

        int currentIndex = 0;
        for (int row = 0; row < rows; ++row) {
            int itemsInRow = columns;
            if (row == 0) {
                // With one row, only the first-row branch runs; with more rows, middle rows stay
                // full.
                itemsInRow -= (int)((itemDecreaser) * 0.5f);
            }
            else if (row == rows - 1) {
                itemsInRow -= (int)Mathf.Ceil((itemDecreaser) * 0.5f);
            }

            // Each row is centred on the middle of the area.
            float x = itemAreaX + itemAreaWidth * 0.5f - (itemsInRow - 1) * 0.5f * cellWidth;

            for (int column = 0; column < itemsInRow; ++column) {
                TrialItem item = placeItems[currentIndex];
                item.logicalPosition = new Vector2(x, y);
                currentIndex++;
                // Move to next square to the right
                x += cellWidth;
            }
            // Get next line
            y += cellHeight;
        }
        return itemSize;
    }
}
