/*
 * Serializable sticker entry pairing a sprite with its numeric ID.
 */
using UnityEngine;

[System.Serializable]
public struct StickerData {
    public Sprite sprite;
    public int id;
}
