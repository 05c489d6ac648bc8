/*
 * Map node that, once started, reports itself to MapNodeManager as activated whenever a
 * MapObjectClickable among its children is clicked.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	[SelectionBase]
	public class MapDynamicNode : DynamicMapObject
	{ 

		// Use this for initialization
		void Start()
		{
		    var clickable = GetComponentInChildren<MapObjectClickable>();
		    if (clickable != null)
		    {
		        clickable.onClick.AddListener(() => MapNodeManager.NodeActivated(this));
		    }
		}
	
	}
}
