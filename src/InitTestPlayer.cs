using QuateVia.player;
using UnityEngine;

/// <summary>
/// Debug method used to set the player to the test player
/// during initialization of the AdventureMap scene.
/// </summary>
public class InitTestPlayer : MonoBehaviour
{
    private void Awake()
    {
        // This runs in Awake, so the test player is set before any Start method in the scene reads
        // the current player.
        PlayerHandler.SetTestPlayer();
    }
}
