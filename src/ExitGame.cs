/*
 * Button handler that either aborts the running level or exits the application, depending on
 * exitType.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using QuateVia;
using QuateVia.ingame;

public class ExitGame : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; any value other than AbortLevel takes the application-exit path.
    /// </summary>
    public ExitType exitType = ExitType.AbortLevel;
    public enum ExitType
    {
        AbortLevel,
        ExitApplication,
    }

    public void OnClick()
    {
        if (exitType == ExitType.AbortLevel)
        {
            // Aborting needs a BaseTrialGame module in the scene; if none is found, only an error
            // is logged and the menu stays as it is.
            BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
            if (game == null)
            {
                Debug.LogError("Could not find BaseTrialGame component in " + SceneManager.GetActiveScene().name);
            }
            else
            {
                MenuManager.Instance.BackToPreviousMenu();
                game.AbortLevel(true);
            }
        }
        else
        {
            GameModule.DisableGUIButtons();
            Ekapeli.ExitGame();
        }
    }
}
