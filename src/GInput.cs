using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's input: the keys, typed text and pointers of Input, given only while inputEnabled
/// (a modal dialog, a scene load or a level's end switch it off), and the escape key, which goes to
/// the handlers of OnEscapePressedEvent, the newest (or the one sent to the top) first, until one
/// takes it.
/// </summary>
public static class GInput
{
    /// <summary>
    /// Returns true when it took the escape press, so the handlers below it do not get it.
    /// </summary>
    public delegate bool EscapeHandler();

    private static readonly List<EscapeHandler> escapeHandlers = new List<EscapeHandler>();

    public static bool inputEnabled = true;

    /// <summary>
    /// A handler is kept once however often it is added; the last added is on top.
    /// </summary>
    public static event EscapeHandler OnEscapePressedEvent
    {
        add
        {
            if (value != null && !escapeHandlers.Contains(value))
            {
                escapeHandlers.Add(value);
            }
        }
        remove
        {
            escapeHandlers.Remove(value);
        }
    }

    public static string inputString
    {
        get { return inputEnabled ? Input.inputString : string.Empty; }
    }

    public static Vector3 mousePosition
    {
        get { return Input.mousePosition; }
    }

    public static bool GetKey(KeyCode key)
    {
        return inputEnabled && Input.GetKey(key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return inputEnabled && Input.GetKeyDown(key);
    }

    public static bool GetKeyUp(KeyCode key)
    {
        return inputEnabled && Input.GetKeyUp(key);
    }

    /// <summary>
    /// Moves an added handler on top, so it gets the next escape press first.
    /// </summary>
    public static void SendEscapeHandlerToTop(EscapeHandler handler)
    {
        if (escapeHandlers.Remove(handler))
        {
            escapeHandlers.Add(handler);
        }
    }

    public static void ClearEscapeHandlers()
    {
        escapeHandlers.Clear();
    }

    /// <summary>
    /// Called once a frame: on an escape press, the handlers from the top down until one takes it.
    /// Escape is not switched off with inputEnabled, so a modal dialog's handler still gets it.
    /// </summary>
    public static void UpdateEscapeHandlers()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        // A handler may add or remove handlers, so a copy is walked.
        EscapeHandler[] handlers = escapeHandlers.ToArray();
        for (int i = handlers.Length - 1; i >= 0; i--)
        {
            if (handlers[i]())
            {
                return;
            }
        }
    }
}
