/*
 * Decides on enable whether the credits button is shown, based on UI settings, whether a player
 * exists, that player's session extras, and whether a trial game is present. OnClick unpauses,
 * records the current scene, and switches to the credits module.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;

public class CreditsButton : MonoBehaviour
{
    public GameObject button;

    private void OnEnable()
    {
        // Hidden when credits are disabled, when there is no player and credits without a player
        // are not allowed, or when a player exists but extras are unavailable.
        if (!QuateVia.game.GameSettings.uiSettings.creditsButtonEnabled || (!QuateVia.game.GameSettings.uiSettings.allowCreditsWithoutPlayer && QuateVia.player.PlayerHandler.CurrentPlayer == null) || (QuateVia.player.PlayerHandler.CurrentPlayer != null && !QuateVia.player.PlayerHandler.CurrentPlayerSessionTimes.extrasAvailable))
        {
            button.SetActive(false);
            return;
        }
        BaseTrialGame trialGame = FindObjectOfType<BaseTrialGame>();
        if (trialGame)
        {
            button.SetActive(false);
        }
        else
        {
            button.SetActive(true);
        }
    }

    public void OnClick()
    {
        QuateVia.Game.SetPaused(false, PauseCause.ScreenShow);
        // Stores the current scene before the module switch.
        Credits.PreviousModuleType = QuateVia.Game.Instance.CurrentSceneName;
        QuateVia.Game.Instance.ActivateModule(SceneName.Credits);
    }
}
