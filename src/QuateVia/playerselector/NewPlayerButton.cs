using QuateVia.game;
using QuateVia.playercreation;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Starts the creation of a new player in the game's player creation scene.
    /// </summary>
    public class NewPlayerButton : MonoBehaviour
    {
        public void OnClick()
        {
            SoundEngine.Instance.PlayClickEffect();
            OpenNewPlayerCreation();
        }

        /// <summary>
        /// A player left over from an earlier, unfinished creation is dropped, so the form starts
        /// empty.
        /// </summary>
        public static void OpenNewPlayerCreation()
        {
            BasePlayerCreationForm.newPlayer = null;
            Game.Instance.ActivateModule(GameSettings.playerCreation.playerCreationScene);
        }
    }
}
