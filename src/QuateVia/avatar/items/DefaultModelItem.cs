/*
 * A wearable item pairing a default cloth model with a material.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
	public class DefaultModelItem : WearableItem
	{
		public ClothModel defaultModel;
		public Material clothMaterial;
	}
}
