/*
 * Resizes the grid's cells whenever the rect changes size, so that they stay square and fit the
 * shorter side of the rect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(GridLayoutGroup))]
public class PictureMatchingContents : UIBehaviour
{
	[SerializeField] private GridLayoutGroup grid = null;
	[SerializeField] private float padding = 25;

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();

		RectTransform rectTransform = transform as RectTransform;
		Vector2 cellSize = grid.cellSize;
		// E.g. a 500x700 rect with spacing 10, padding 25 and 4 columns gives (500-10-50)/4 = 110.
		cellSize.x = ((Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) - Mathf.Max(grid.spacing.x, grid.spacing.y) - padding * 2) / grid.constraintCount);
		cellSize.y = cellSize.x;
		grid.cellSize = cellSize;
	}
}
