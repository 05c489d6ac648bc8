/*
 * A map pawn that accepts only content with a TreasureChest; any other content, or null, clears
 * it. An accepted chest loses its ChestClicked component and is placed at the world origin. Clicks
 * on the chest's EventDispatcher are passed to the pawn's own dispatcher, which raises its
 * mouse-clicked notification.
 */
namespace QuateVia.levelselector.map {
	public class TreasureChestPawn : Map3DPawn {
		public override UnityEngine.GameObject Content {
			get {
				return base.Content;
			}
			set {
				QuateVia.treasure.TreasureChest treasureChest = value != null ? value.GetComponent<QuateVia.treasure.TreasureChest>() : null;

				if(treasureChest != null) {
					base.Content = value;
					if(value != null) {
						QuateVia.treasure.ChestClicked clicked = value.GetComponentInChildren<QuateVia.treasure.ChestClicked>();
						if(clicked != null) {
							UnityEngine.Object.Destroy(clicked);
						}

						EventDispatcher e = value.GetComponentInChildren<EventDispatcher>();
						// Needs an EventDispatcher somewhere in the chest's hierarchy.
						e.gameObject.AddEventListener<QuateVia.game.MouseClickedEvent>(ForwardClickEvent);
						treasureChest.transform.position = UnityEngine.Vector3.zero;
					}
				} else {
					base.Content = null;
				}
			}
		}

		private void ForwardClickEvent(QuateVia.game.MouseClickedEvent e) {
			// Try to find the parent object's event dispatcher and raise the mouse click event
			EventDispatcher e2 = GetComponent<EventDispatcher>();
			e2.NotifyMouseClicked();
		}
	}
}
