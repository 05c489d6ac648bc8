/*
 * Drives automated play while the game's test-robot flag is set. One coroutine keeps clicking
 * either a random clickable, the replay button or the trial's target answer. Another uses a random
 * usable card every five to ten seconds. Whether an answer is correct is drawn against
 * performanceChance, which Start samples once from performanceDistribution. Start must find the
 * trial behaviour before the coroutines run, because StartRobot does nothing until initialized is
 * set; OnEnable therefore only restarts them after a later re-enable, and OnDisable stops them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.levels;

/// <summary>
/// Test robot that plays trials automatically with a randomized success rate.
/// </summary>
public class TestRobot : Robot
{
    private const float TARGET_SEARCH_INTERVAL = 0.5f;
    
    protected BaseTrialBehaviour trialBehaviour;
    protected BaseTrialGame _module;
    private PlayerInventory _playerInventory;
    private bool initialized;

    [SerializeField]
    protected float performanceChance = 0.8f;
    /// <summary>
    /// The default curve maps a uniform draw to success rates between 0.65 and 1, and most draws
    /// land between 0.8 and 0.95.
    /// </summary>
    public AnimationCurve performanceDistribution = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0.65f), new Keyframe(0.15f, 0.8f), new Keyframe(0.8f, 0.95f), new Keyframe(1f, 1f) });

    /// <summary>
    /// Looked up on first use and cached; while no module exists, each access searches again.
    /// </summary>
    protected BaseTrialGame Module
    {
        get
        {
            if (_module == null)
            {
                _module = GameModule.FindModule<BaseTrialGame>();
            }
            return _module;
        }
    }

    /// <summary>
    /// Loaded on first access from the current player's saved progress, with a new PlayerInventory
    /// as the default.
    /// </summary>
    protected PlayerInventory Inventory
    {
        get
        {
            if (_playerInventory == null)
            {
                _playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
            }
            return _playerInventory;
        }
    }

    void OnEnable()
    {
        StartRobot();
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    protected virtual void Start()
    {
        // Sampled before StartRobot so the coroutines use the drawn rate.
        performanceChance = GetWeighedRandomVal();
        FindTrialBehaviour();
        StartRobot();   
    }

    public float GetWeighedRandomVal()
    {
        if (performanceDistribution != null && performanceDistribution.length > 0)
        {
            // Scales the uniform draw to the curve's last key time so the whole curve is sampled;
            // with the default curve, ending at 1, the draw is used as is.
            float normilizedEval = UnityEngine.Random.value * performanceDistribution.keys[performanceDistribution.length-1].time;
            return performanceDistribution.Evaluate(normilizedEval);
        } else
        {
            // Without a curve, the serialized value is kept.
            return performanceChance;
        }
        
    }

    private void StartRobot()
    {
        if (initialized)
        {
            StartCoroutine(TryToFindTargetAnswer());
            StartCoroutine(TryToUseCards());
        }
    }

    private BaseTrialBehaviour FindTrialBehaviour()
    {
        // Runs only once: later calls return the cached behaviour, and if no module exists,
        // initialized stays false and the robot never starts.
        if (!initialized && Module != null)
        {
            trialBehaviour = Module.GetComponent<BaseTrialBehaviour>();
            this.initialized = true;
        }
        return trialBehaviour;
    }

    IEnumerator TryToUseCards()
    {
        // Without a card panel the coroutine ends at once and no cards are used.
        if (Module.levelCards.cardHolderPanel != null)
        {
            while (true)
            {
                float delay = RandRange.RandFloat(5f, 10f);
                yield return new WaitForSeconds(delay);
                var usableCards = Module.levelCards.cardHolderPanel.GetUsableCards();
                if (usableCards.Count > 0)
                {
                    var card = usableCards[RandRange.RandInt(0, usableCards.Count)];
                    Module.levelCards.cardHolderPanel.UseCard(card);
                }
            }
        }
    }

    protected virtual IEnumerator TryToFindTargetAnswer()
    {
        // The flag is checked on each pass, so clearing it ends the loop until the robot is
        // started again.
        while (QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
        {
            if (trialBehaviour != null)
            {
                bool hasClicked = false;
                // A click from the random-clickable pass takes priority over answering on that
                // pass.
                hasClicked = ClickRandomClickable();
                // click relevant object
                if (!hasClicked)
                {
                    // replay button
                    bool hasClickedReplay = false;

                    // The replay button is tried only outside demo levels, and then on about a
                    // quarter of passes, so answering still happens most of the time.
                    if (Module.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO && Module.replayButton != null && Module.replayButton.activeInHierarchy && Module.replayButton.IsClickable())
                    {
                        if (UnityEngine.Random.Range(0f, 1f) < 0.25f)
                        {
                            ClickObject(Module.replayButton);
                            hasClickedReplay = true;
                        }
                    }

                    if (!hasClickedReplay)
                    {
                        bool correct = DetermineCorrectness();
                        var obj = trialBehaviour.GetTargetAnswerObject(correct);
                        if (obj != null)
                        {
                            // Inactive answer objects are skipped, and the next pass tries again.
                            if (obj.gameObject.activeInHierarchy)
                            {
                                this.ClickObject(obj.gameObject);
                            }
                        }
                    }
                }
            }
            // Waits up to half a second between passes.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
        }
    }

    /// <summary>
    /// Draws a correct answer with probability performanceChance. For a robot at 0.8 or higher, a
    /// miss is turned into a correct answer when the current target item already has a recorded
    /// mistake; with chance 0.9 and one earlier miss on the target, the answer is always correct.
    /// </summary>
    private bool DetermineCorrectness()
    {
        bool correct = UnityEngine.Random.Range(0f, 1f) < performanceChance;
        if (!correct)
        {
            if (performanceChance >= 0.8f)
            {
                int timesTargetItemMistaken = 0;
                string targetItemId = null;
                // Only the first target among the active items is checked.
                for (int i=0; i<trialBehaviour.activeTrialItems.Count; ++i)
                {
                    var trialItem = trialBehaviour.activeTrialItems[i];
                    if (trialItem.isTarget)
                    {
                        targetItemId = trialItem.name;
                        break;
                    }
                }
                if (targetItemId != null)
                {
                    Module.itemMistakes.TryGetValue(targetItemId, out timesTargetItemMistaken);
                    if (timesTargetItemMistaken > 0)
                    {
                        correct = true;
                    }
                }
            }
        }
        return correct;
    }

}
