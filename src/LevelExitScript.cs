using UnityEngine;
using QuateVia.ingame;

/// <summary>
/// This class provides an on-screen exit button and waits for the player to hit ESC.
/// It exits the current game module when one of them happens.
/// </summary>
[DisallowMultipleComponent]
public class LevelExitScript : MonoBehaviour
{
    BaseTrialGame gameModule;

    void Start()
    {
        gameModule = GameModule.FindModule<BaseTrialGame>();
        if (gameModule == null)
        {
            Debug.LogError("Could not find BaseTrialGame");
            // Disabling also unsubscribes from Escape, so OnEscPressed never runs with a null
            // module.
            enabled = false;
        }
    }

    void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }
    void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    bool OnEscPressed()
    {
        // Escape is handled only while a level runs; returning false leaves the press to other
        // listeners.
        if (gameModule.levelStarted)
        {
            if (GInput.GetKey(KeyCode.LeftShift) || GInput.GetKey(KeyCode.RightShift))
            {      // Quick exit with shift+escape
                // Disabled first so the handler unsubscribes before the abort, and a repeated
                // Escape cannot reach the aborted module.
                enabled = false;
                gameModule.AbortLevel(true);
            }
            else
            {
                gameModule.ExitModule();
            }
            return true;
        }
        return false;
    }

    public void OnClick()
    {
        // The button does nothing while any menu is open, unlike Escape.
        if (!MenuManager.Instance.InMenus())
        {
            gameModule.ExitModule();
        }
    }

}
