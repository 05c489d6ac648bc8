/*
 * Sizes a grid of square cells so that the active children fill this rect. The rows come from the
 * rect's aspect ratio and the columns from the count, and the layout is redone whenever the rect
 * changes size.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class PictureLocationContents : UIBehaviour {
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange();
		int activeChildCount = 0;
		for (int i =0; i<grid.transform.childCount; i++) {
			if (grid.transform.GetChild(i).gameObject.activeInHierarchy) {
				activeChildCount++;
			}
		}
		Fit(activeChildCount);
	}

	/// <summary>
	/// Example: a 400×200 rect with 8 items gives rowsY = ceil(sqrt(200·8/400)) = 2 and rowsX =
	/// ceil(8/2) = 4.
	/// </summary>
	internal void GuessGridCount(int count, out int rowsX, out int rowsY) {
		RectTransform rt = transform as RectTransform;
		rowsY = Mathf.CeilToInt(Mathf.Sqrt(rt.rect.height * count / rt.rect.width));
		rowsX = Mathf.CeilToInt((float)count / rowsY);
	}

	internal void Fit(int elementCount) {
		RectTransform rt = transform as RectTransform;
		int X, Y;
		GuessGridCount (elementCount, out X, out Y);
		grid.constraintCount = X;
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		// The smaller of the two fits keeps the cells square inside both dimensions. For 400×200
		// with 4×2 this is min(100, 100) = 100.
		float size = Mathf.Min (rt.rect.height/Y, rt.rect.width/X);
		grid.cellSize = new Vector2(size,size);
	}
}
