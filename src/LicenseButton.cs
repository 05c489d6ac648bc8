/*
 * Opens the license screen module when its button is clicked.
 */
using QuateVia.ingame;
using UnityEngine;

public class LicenseButton : MonoBehaviour
{
    public void ButtonClicked()
    {
        QuateVia.Game.Instance.ActivateModule(SceneName.LicenseScreen);
    }
}
