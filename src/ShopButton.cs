/*
 * Stores the assigned shop inventory prefab on ShopScreen, then activates the shop screen module.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour
{
    public ShopInventory shopInventoryPrefab;
    
    public void OpenShop()
    {
        ShopScreen.shopInventory = shopInventoryPrefab;
        QuateVia.Game.Instance.ActivateModule(SceneName.ShopScreen);
    }
}
