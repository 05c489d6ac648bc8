/*
 * Turns a pointer click into avatar movement. It casts a ray from the map camera through the click
 * position. If the first hit within 150 units on blockingLayers is on the Terrain layer, the
 * avatar navigates to the hit point. Hits on other layers in the mask block the click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace QuateVia.adventuremap
{
	public class TerrainClickHandler : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField][FormerlySerializedAs("terrainLayer")]
		private LayerMask blockingLayers = 0;
		/// <summary>
		/// Holds a layer index from NameToLayer, not a bit mask, and is compared with
		/// gameObject.layer.
		/// </summary>
		private LayerMask terrainLayer;
		        
		private AdventureMap map;

		private void Awake()
		{
			terrainLayer = LayerMask.NameToLayer("Terrain");
		}
				
		#region IPointerClickHandler implementation

		public void OnPointerClick(PointerEventData eventData)
		{
            if (!AvatarNavigator.HasInstance || Game.Paused) return;

            // The map is looked up on the first click and then cached.
            if (map == null)
			{
				map = AdventureMap.Instance;
				if (map == null)
				{
					Debug.LogError("Terrain click but no map instance!?");
					return;
				}
			}

			if (map.MapCamera == null)
			{
				Debug.LogWarning("Map camera not available for terrain click?");
				return;
			}

			Ray ray = map.MapCamera.ScreenPointToRay(eventData.position);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit, 150f, blockingLayers))
			{
				if (hit.collider.gameObject.layer == this.terrainLayer)
				{
					AvatarNavigator.Instance.NavigateTo(hit.point);
				}
			}

		}

		#endregion
	}
}
