using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.map {
	public class ShopDebugList : MonoBehaviour {
		public GameObject buttonPrefab;
		
		// Use this for initialization
		void Start () {
			// Each name must match a prefab under Resources/Map/Shop Pawns that has a MapShopPawn
			// with an inventory set.
			string[] shops = new string[] { "Shop Pawn - Accessories", "Shop Pawn - Barber", "Shop Pawn - Clothes", "Shop Pawn - Gameplay", "Shop Pawn - Shoes" };
			foreach (string shop in shops) {
				print(shop);
				GameObject obj = Resources.Load<GameObject>("Map/Shop Pawns/" + shop);
				MapShopPawn pawn = obj.GetComponent<MapShopPawn>();
				AddButton(pawn);
			}
		}

		private void AddButton(MapShopPawn mapShopPawn) {
			// Using clone to not restart this logic from itself in the later scene.
			GameObject clone = Instantiate(buttonPrefab);
			clone.transform.SetParent(transform, false);

			// Set button text.
			clone.GetComponentInChildren<Text>().text = mapShopPawn.shopInventoryPrefab.name;

			// Add even handler.
            clone.GetComponent<Button>().onClick.AddListener(() => {
				ShopScreen.shopInventory = mapShopPawn.shopInventoryPrefab;
				Game.Instance.ActivateModule(SceneName.ShopScreen);
			});
        }
	}
}
