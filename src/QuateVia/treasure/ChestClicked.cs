using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.treasure
{
    /// <summary>
    /// Put this script on the GO that will receive the click call.
    /// When the chest is clicked, it becomes unclickable and sends
    /// the GiveCards message upwards.
    /// </summary>
    public class ChestClicked : MonoBehaviour
    {
        public void OnClick()
        {
            // The chest is made unclickable before the message is sent, so repeated clicks cannot
            // deal the cards twice.
            gameObject.SetClickable(false);
            // RequireReceiver logs an error if no parent object has a GiveCards method.
            gameObject.SendMessageUpwards("GiveCards", SendMessageOptions.RequireReceiver);
        }
    }
}
