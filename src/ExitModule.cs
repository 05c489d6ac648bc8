/*
 * Handles leaving the current screen, either by pressing Escape or by a click. Both paths end in
 * DoExit, which opens a configured scene or hands the exit to a game module's own ExitModule.
 * Escape is subscribed only while the component is enabled.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.playerselector;
using Localization;
using QuateVia.levelselector;
using Game = QuateVia.Game;
using QuateVia.levels;

[DisallowMultipleComponent]
public class ExitModule : MonoBehaviour
{
    [SerializeField]
    private GameModule gameModule;

    public SceneName SceneToStart = SceneName.none;

    public bool exitInMenus = false;

    private void OnEnable()
    {
        // The handler returns true when it handled Escape. This subscription is paired with the
        // removal in OnDisable, so a disabled component never reacts.
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    private void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    private bool OnEscPressed()
    {
        Button exitBtn = GetComponent<Button>();

        // An attached button that is not interactable blocks the Escape exit, and the key is
        // reported as not handled.
        if (exitBtn != null && !exitBtn.IsInteractable())
        {
            return false;
        }

        Debug.Log("ExitModule");

        SoundEngine.Instance.PlayClickEffect();

        DoExit();

        return true;
    }

    public void OnClick()
    {
        if (this.enabled)
        {
            // Clicks are ignored while a menu is open unless exitInMenus is set.
            if (exitInMenus || !MenuManager.Instance.InMenus())
            {
                DoExit();
            }
        }
    }

    public void DoExit()
    {
        // A configured scene takes precedence over the module's exit logic.
        if (SceneToStart != SceneName.none)
        {
            Game.Instance.ActivateModule(SceneToStart);
        }
        else
        {
            if (gameModule == null)
            {
                gameModule = GameModule.FindModule();
                if (gameModule == null)
                {
                    Debug.LogError("Could not find GameModule!");
                    // Return to the player selector
                    PlayerSelector.StartPlayerSelector();
                    return;
                }
            }
            gameModule.ExitModule();
        }
    }
}
