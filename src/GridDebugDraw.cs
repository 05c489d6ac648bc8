/*
 * Holds a grid reference and a draw color for a component that requires a Grid on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(Grid))]
public class GridDebugDraw : MonoBehaviour
{
	private Grid m_grid;

	public Color gridColor = Color.red;

}
