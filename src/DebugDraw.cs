/*
 * Draws a rectangle's outline as four Debug lines in the XY plane at depth z.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class DebugDraw
{
	/// <summary>
	/// The Conditional attributes remove calls, arguments included, from builds where neither
	/// UNITY_EDITOR nor DEBUG is defined.
	/// </summary>
	[Conditional("UNITY_EDITOR")] [Conditional ("DEBUG")] 
	public static void DrawRect(Rect rect, Color color, float duration, float z = 0)
	{
		// Draw lines
		Debug.DrawLine(new Vector3(rect.min.x, rect.min.y, z), new Vector3(rect.min.x, rect.max.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.min.x, rect.max.y, z), new Vector3(rect.max.x, rect.max.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.max.x, rect.max.y, z), new Vector3(rect.max.x, rect.min.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.max.x, rect.min.y, z), new Vector3(rect.min.x, rect.min.y, z), color, duration);
	}
}
