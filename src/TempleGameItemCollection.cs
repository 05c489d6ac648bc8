/*
 * A list of named item sprites. GetItem returns the first entry whose name matches, ignoring case,
 * or logs an error and returns null when none does.
 */
using System;
using UnityEngine;

[Serializable]
public class TempleGameItemDef
{
	public string name;
	public Sprite sprite;
}

[CreateAssetMenu(menuName = "TempleGame/Item Collection")]
public class TempleGameItemCollection : ScriptableObject
{
	public TempleGameItemDef[] items;

	public TempleGameItemDef GetItem(string name)
	{
		foreach (var item in items)
		{
			if (item.name.EqualsIgnoreCase(name))
			{
				return item;
			}
		}

		Debug.LogError("Didn't find temple item named '" + name + "'!");
		return null;
	}
}
