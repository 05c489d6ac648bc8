/*
 * Lists cloth models, with None first so the zero default means none.
 */
using QuateVia.utils;
using UnityEngine;

namespace QuateVia.avatar.items
{
	public enum ClothModel
	{
		None,
		DefaultShirt, 
		DefaultDress, 
		DefaultHands, 
		DefaultPants, 
		DefaultFeet
	}
}
