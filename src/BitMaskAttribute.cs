using UnityEngine;

/// <summary>
/// Marks a flags enum field that the inspector edits as a mask, so several values can be chosen
/// at once.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
}
