/*
 * Hides the button on wake if dimension settings are inactive; clicking it switches to the menu
 * named DimensionKnowledge.
 */
using QuateVia;
using QuateVia.game;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DimensionVisualizerButton : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
		if (!GameSettings.dimensionSettings.IsActive)
		{
			gameObject.SetActive(false);
		}
    }

    public void OnClick()
    {
        MenuManager.Instance.SwitchMenu("DimensionKnowledge", null);
    }
}
