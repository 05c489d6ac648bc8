/*
 * A Unity asset, creatable from the Assets menu, that holds a list of house items.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class HouseItemCollection : ScriptableObject
{
    public List<HouseItem> items;
}
