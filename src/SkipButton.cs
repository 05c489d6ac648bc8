/*
 * Button handler that asks the BaseTrialGame module, found once in Start, to skip the current
 * trial.
 */
using UnityEngine;
using QuateVia;
using QuateVia.ingame;

public class SkipButton : MonoBehaviour
{
    private BaseTrialGame game;

    void Start()
    {
        game = GameModule.FindModule<BaseTrialGame>();
    }

    public void OnClick()
    {
        game.SkipTrial();
    }

}
