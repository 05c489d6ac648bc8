/*
 * Grants the current player deltaCoinCount coins each time Left Ctrl, Left Shift and L are pressed
 * together.
 */
using UnityEngine;
using QuateVia.player;

public class AddMoney : MonoBehaviour
{
    public int deltaCoinCount = 100;

    private void Awake()
    {
        // Starts inactive, so Update runs only after reactivation.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (GInput.GetKey(KeyCode.LeftControl) && GInput.GetKey(KeyCode.LeftShift) && GInput.GetKeyDown(KeyCode.L))
        {
            PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(deltaCoinCount);
        }
    }
}
