/*
 * Provides a shared base for score bars driven by a UI slider: a static factory finds or creates
 * the radial bar and then hands setup to the concrete subclass's Initialize. Subclasses implement
 * the trial-event methods, while the base maps MaxValue and CurrentValue straight onto the slider.
 * Setting CurrentValue toggles the optional glow and fires a particle burst whose kind depends on
 * whether the value fell or rose, unless ShowHighlights is cleared.
 */
using QuateVia.adaptation;
using UnityEngine;
using QuateVia;
using QuateVia.ingame;
using QuateVia.ingame.scorebar;
using UnityEngine.UI;

public abstract class BaseScoreBar : MonoBehaviour, ScoreBarSystem {
	protected ScoreMeterType scoreMeterType;

    [SerializeField]
	protected Slider correctSlider;

    [SerializeField]
    protected ScoreBarParticleBurst correctBurst;

    [SerializeField]
    protected GameObject glow;

	private const string INSTANCE_NAME = "ScoreBar";

	/// <summary>
	/// Only RADIAL is handled, and any other meter type throws NotSupportedException. An existing
	/// ScoreBarRadial in the scene is reused with its parent as the root, so repeated calls do not
	/// stack bars, and the parent argument is used only for a newly instantiated prefab. Initialize
	/// runs on every call, whether the bar was reused or newly made.
	/// </summary>
	public static ScoreBarSystem Create(ScoreMeterType meterType, int trialCount, ScoreMeterProgressType progressType, GameObject parent) {

        GameObject go = null;

        ScoreBarSystem script = null;

		switch (meterType) 
        {
            case ScoreMeterType.RADIAL:
                script = Object.FindObjectOfType<ScoreBarRadial>();
                if (script != null)
                {
                    go = ((MonoBehaviour)script).transform.parent.gameObject;
                }
                if (go == null)
                {
                    go = Object.Instantiate(Resources.Load("ScoreBarRadial")) as GameObject;
                    // The prefab root does not carry the script itself, so the component is looked
                    // up among its children.
                    script = go.GetComponentInChildrenRecursive<ScoreBarRadial>();
                    go.transform.SetParent(parent.transform, false);
                }                
                break;
            default:
                throw new System.NotSupportedException();
        }		
		script.Initialize(meterType, trialCount, progressType);
        return script;
	}

    public void PlayVictorySequence()
    {

    }

    public abstract void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType);

    public virtual bool scoreBarActsAsReplayButton { get { return false; } }

    public abstract void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft);
    public abstract void Remove();
    public abstract int GetScore();


    public abstract void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);

    public abstract void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);

    public abstract void UndeterminedTrial();
    public abstract void LevelFinished();

    public int MaxValue 
    {
		// The slider's float maximum is truncated to an int.
		get{ return (int) correctSlider.maxValue; }
		set{ correctSlider.maxValue = value; }
	}

    protected bool ShowHighlights = true;

	public virtual int CurrentValue 
    {
		get{ return (int) correctSlider.value; } 
        set{

            // Assigning the current value again does nothing, so no glow change or burst fires.
            if (value != CurrentValue)
            {
                if(glow != null)
                {
                    glow.SetActive(value > 0);
                }

                // The comparison uses the slider before the write, so lowering from 5 to 3 gives
                // WRONG and raising from 3 to 4 gives CORRECT.
                Highlight.HighlightType type = (value < correctSlider.value) ?
                    Highlight.HighlightType.WRONG : Highlight.HighlightType.CORRECT;
                // A WRONG burst fires before the slider drops and a CORRECT burst fires after it
                // rises, so each burst happens while the slider shows the larger of the two
                // values.
                if (ShowHighlights && (type == Highlight.HighlightType.WRONG))
                {
                    // Decrease
                    HighlightProgress(type);
                }

                // Negative values are stored as 0, but the glow and highlight type were decided
                // from the raw value; for example, setting -2 from 1 turns the glow off, fires
                // WRONG and leaves the slider at 0.
                correctSlider.value = System.Math.Max(0, value);

                if (ShowHighlights && type == Highlight.HighlightType.CORRECT)
                {
                    // Regular increase
                    HighlightProgress(type);
                }
            }
        }
	}

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="GraphoGame.ingame.scorebar.ScoreBarRadial"/> ignore practice trials.
    /// Default: false
    /// </summary>
    /// <value><c>true</c> if ignore practice trials; otherwise, <c>false</c>.</value>
    public virtual bool IgnorePracticeTrials { get; set;}

    internal virtual void HighlightProgress(Highlight.HighlightType type)
    {
        this.correctBurst.Burst(type);
    }

}
