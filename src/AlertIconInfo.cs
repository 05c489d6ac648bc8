/*
 * Serializable pair of a sprite and a tint color for an alert icon.
 */
using UnityEngine;

[System.Serializable]
public struct AlertIconInfo {
    public Sprite icon;
    public Color color;
}
