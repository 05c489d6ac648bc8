/*
 * Asset holding the sticker entries that the sticker book maps by ID.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class StickerCollection : ScriptableObject
{
	public List<StickerData> stickers;
}
