/*
 * Ends the active trial as skipped, either when a per-trial timeout runs out or when the player
 * presses a skip button that appears after a set time. Init must supply both times before Start
 * runs, because Start creates the button only when skipButtonTime is positive. The component is
 * enabled only between the trial's active and ending events, and Update counts scaled game time
 * while the trial result is still undetermined. SkipTrial marks the result as skipped, hides or
 * resets the trial items according to the feedback settings, and then ends the trial.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseTrialBehaviour))]
public class TrialSkipBehaviour : MonoBehaviour {

    public const string SKIP_BUTTON_RES_NAME = "SkipButton uGUI";

    // Exercise time out to move to next trial
    float trialTimeOut;
    float skipButtonTime;

    float trialTimer;

    GameObject skipButton;
    BaseTrialBehaviour trialBehaviour;
    protected BaseTrialGame baseModule;


    public void Init(float trialTimeOut, float skipButtonTime)
    {
        this.trialTimeOut = trialTimeOut;
        this.skipButtonTime = skipButtonTime;
    }

    void Start()
    {
        // The component stays disabled until TrialStarted, so Update does not count time between
        // trials.
        enabled = false;

        baseModule = GetComponent<BaseTrialGame>();

        trialBehaviour = GetComponent<BaseTrialBehaviour>();

        if(skipButtonTime > 0)
        {
            skipButton = Instantiate(Resources.Load<GameObject>(SKIP_BUTTON_RES_NAME));
            skipButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                // The button hides itself before the trial is skipped, so it cannot be pressed
                // twice.
                skipButton.SetActive(false);
                SkipTrial();
            });
            skipButton.SetActive(false);
        }

        trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
        trialBehaviour.trialEvents.TrialEndingEvent += TrialEnded;
    }

    public void TrialStarted()
    {
        ResetBehaviour();
        enabled = true;
    }

    public void TrialEnded()
    {
        enabled = false;
        if (skipButton != null) skipButton.SetActive(false);
    }

    public virtual void SkipTrial()
    {
        Trial trial = baseModule.activeTrial;
        // Skipping is ignored unless a trial exists and is in the Active state.
        if (trial == null || baseModule.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
        {
            return;
        }
        Debug.Log("Skipping trial...");

        baseModule.trialBehaviour.SetTrialItemsClickable(false);

        if(baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
        {
            baseModule.PlayTrialInstruction(0.0f);
        }
        baseModule.trialResult = TrialResult.Skipped;
        var objects = baseModule.trialItemFactory.activeTrialObjects;
        // The list is walked backwards, and objects that are already hidden are skipped.
        // Non-targets are always disabled. Targets are disabled only when there is no wrong-trial
        // feedback; otherwise they are reset after one second, unless the wrong feedback is
        // ForceCorrect.
        for (int i = objects.Count - 1; i >= 0; i--)
        {
            var obj = objects[i];
            var go = obj.gameObject;
            if (!go.activeSelf) continue;

            if(obj.Item.isTarget)
            {
                if(!baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
                {
                    baseModule.itemBehaviour.DisableTrialItem(obj, 0.6f);
                }
                else
                {
                    // Skipping listen, identify, and other trials where wrong items remain to the screen
                    if(baseModule.trialBehaviour.feedback.wrong != TrialWrongFeedback.ForceCorrect)
                    {
                        baseModule.ResetTrialItemAfterDelay(go, 1f);
                    }
                }
            }
            else
            {
                baseModule.itemBehaviour.DisableTrialItem(obj, 0.6f);
            }
        }
        trialBehaviour.EndTrial();
    }

    void ResetBehaviour() {
        trialTimer = 0;
        if (skipButton != null) skipButton.SetActive(false);
    }

    void Update() {
        if (baseModule.activeTrial == null) return;
        // Once a result is set, timing stops even though the component is still enabled.
        if (baseModule.trialResult != TrialResult.Undetermined) return;

        trialTimer += Time.deltaTime;

        // Both checks run in the same frame: with a timeout of 10 and a button time of 5, the
        // button shows at about 5 seconds and the trial is skipped just past 10.
        if (trialTimeOut > 0 && trialTimer > trialTimeOut)
        {
            // Timeout trial
            SkipTrial();
        }
        if (skipButtonTime > 0 && skipButton != null && trialTimer > skipButtonTime && !skipButton.activeSelf)
        {
            // Show skip button
            skipButton.SetActive(true);
            // The button's active state guards this block, so the skip-with-arrow instruction is
            // queued once each time the button appears.
            var clip = QuateVia.game.SoundInstructor.CreateInstructionClip(QuateVia.game.InstructionSound.skipWithArrow);
            if (clip != null)
            {
                baseModule.trialSoundEngine.QueueSound(clip);
            }
        }
    }
}
