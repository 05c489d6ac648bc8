/*
 * An asset that holds a list of sprites. FindSprite returns the first sprite whose name matches by
 * EqualsIgnoreCase, or null when nothing matches or the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class SpriteCollection : ScriptableObject
{
	public List<Sprite> sprites;

	public Sprite FindSprite(string name)
	{
		if (this.sprites == null || this.sprites.Count <= 0)
		{
			return null;
		}

		foreach (Sprite sprite in sprites)
		{
			if (sprite.name.EqualsIgnoreCase(name))
			{
				return sprite;
			}
		}

		return null;
	}
}
