using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class ShopScreenToggle : MonoBehaviour
{
	/// <summary>
	/// Intended as the target of a UI button's click event.
	/// </summary>
	public void OnClick()
    {
        // Helps enable/disable shop screen from UI buttons
        Game.Instance.ActivateModule(SceneName.ShopScreen);
    }
} // ShopScreenToggle
