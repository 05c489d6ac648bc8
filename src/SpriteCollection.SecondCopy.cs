/*
 * A list of sprites that FindSprite searches by name, ignoring case. It returns the first match,
 * or null when the list is missing, empty or has no match.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class SpriteCollection : ScriptableObject
{
	public List<Sprite> sprites;

	public Sprite FindSprite(string name)
	{
		if (sprites == null || sprites.Count <= 0)
			return null;

		foreach (var sprite in sprites)
		{
			if (sprite.name.EqualsIgnoreCase(name))
				return sprite;
		}

		return null;
	}
}
