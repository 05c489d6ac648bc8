using UnityEngine;

/// <summary>
/// Sets the mouse cursor by type. The cursor images are the textures "Cursors/{type}" in
/// Resources, read by Init; a type is set again only when it changes.
/// </summary>
public static class MouseCursorManager
{
    public enum CursorType
    {
        Arrow,
        Point,
        HandGrabbing,
        ClosedHand
    }

    private const string CURSOR_RESOURCE_PATH = "Cursors/";

    private static Texture2D[] cursorTextures;
    private static CursorType _cursorType = CursorType.Arrow;

    public static CursorType cursorType
    {
        get { return _cursorType; }
        set
        {
            if (value != _cursorType)
            {
                _cursorType = value;
                ApplyCursor();
            }
        }
    }

    /// <summary>
    /// Reads the cursor images and shows the current type.
    /// </summary>
    public static void Init()
    {
        System.Array types = System.Enum.GetValues(typeof(CursorType));
        cursorTextures = new Texture2D[types.Length];
        foreach (CursorType type in types)
        {
            cursorTextures[(int)type] = Resources.Load<Texture2D>(CURSOR_RESOURCE_PATH + type);
        }
        ApplyCursor();
    }

    private static void ApplyCursor()
    {
        // Before Init there are no images, and the system cursor stays.
        if (cursorTextures == null)
            return;

        Cursor.SetCursor(cursorTextures[(int)_cursorType], Vector2.zero, CursorMode.Auto);
    }
}
