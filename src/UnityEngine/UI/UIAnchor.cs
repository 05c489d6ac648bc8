/*
 * Callback type that receives a canvas with its scale factor, screen size and DPI.
 */
namespace UnityEngine.UI
{
	public delegate void OnCanvasScale (Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi);
}
