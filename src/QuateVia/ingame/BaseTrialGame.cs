/*
 * Runs one trial-based level. The abstract BaseTrialGame takes the current GameLevel and
 * adaptation from GameHandler, wires up trial and item behaviours, an item factory and a trial
 * sound engine, and moves the private LevelState through None, Running, Ending and StartingReward,
 * with Aborted as a terminal exit. Awake disables the component until StartLevel has run, which
 * may wait for an additive background scene to load, so Start builds the GUI afterwards. Trial
 * behaviour events call back into this class to count answers, adjust the level timeout and check
 * for the end. Ending evaluates the pass settings, saves progress, informs adaptation and
 * listeners, may show a summary, then pays rewards.
 */
using QuateVia.debug;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.GUI;
using QuateVia.ingame.scorebar;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.ui;
using Localization;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Reward = QuateVia.game.Reward;

namespace QuateVia.ingame
{

[DisallowMultipleComponent]
public abstract class BaseTrialGame : GameModule
{
    #region Events

    /// <summary>
    /// Signature for LevelResultEvent: the level result plus the LogEventParameter list gathered in
    /// levelResultParams while ending, skipping or aborting.
    /// </summary>
    public delegate void LevelResultDelegate(LevelResult result, List<LogEventParameter> levelResultParams);
    /// <summary>
    /// Backing delegate for LevelResultEvent. It is invoked only from CallLevelEndedEvent, together
    /// with _levelEndedEvent.
    /// </summary>
    LevelResultDelegate _levelResultEvent;
    /// <summary>
    /// Called when the level ended if the player passed or not.
    /// </summary>
    public event LevelResultDelegate LevelResultEvent
    {
        // Adding a handler goes through DelegateHelper.RegisterEvent, and the returned delegate
        // replaces the stored one. Removing a handler is a plain delegate removal. The two events
        // below use the same pattern.
        add { _levelResultEvent = (LevelResultDelegate)DelegateHelper.RegisterEvent(_levelResultEvent, value); }
        remove { _levelResultEvent -= value; }
    }

    /// <summary>
    /// Invoked from CallLevelEndedEvent right after _levelResultEvent, so listeners of both events
    /// see them in that order on passing, failing, skipping and aborting.
    /// </summary>
    DefaultDelegate _levelEndedEvent;
    /// <summary>
    /// Called when the level ended both passes.
    /// </summary>
    public event DefaultDelegate LevelEndedEvent
    {
        add { _levelEndedEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelEndedEvent, value); }
        remove { _levelEndedEvent -= value; }
    }

    /// <summary>
    /// Raised only from CheckLevelTimeOut, before LevelTimeOut ends the level, so its listeners run
    /// while the level state is still Running.
    /// </summary>
    DefaultDelegate _levelTimeOutEvent;
    /// <summary>
    /// The level ended when the time ran out.
    /// </summary>
    public event DefaultDelegate LevelTimeOutEvent
    {
        add { _levelTimeOutEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelTimeOutEvent, value); }
        remove { _levelTimeOutEvent -= value; }
    }

    #endregion

    // Trial Object resources
    [Header("Behaviours")]
    public BaseItemFactory trialItemFactory;

    /// <summary>
    /// Optional inspector reference. SetTrialBehaviour falls back to a component on this object and
    /// then to a newly added BaseTrialBehaviour.
    /// </summary>
    [SerializeField]
    protected BaseTrialBehaviour _trialBehaviour;
    public BaseTrialBehaviour trialBehaviour { get { return _trialBehaviour; } }

    /// <summary>
    /// Optional inspector reference, resolved by SetItemBehaviour in the same order as the trial
    /// behaviour.
    /// </summary>
    [SerializeField]
    protected BaseItemBehaviour _itemBehaviour;
    public BaseItemBehaviour itemBehaviour { get { return _itemBehaviour; } }

    /// <summary>
    /// Added or fetched in InitLevel. Its GetTrialsLeft results feed the predicted trial count, the
    /// score bar size and CheckToEndLevel.
    /// </summary>
    public TrialCountBehaviour trialCountBehaviour { get; private set; }

    /// <summary>
    /// True if we should use the trial background extra props from 
    /// </summary>
    [SerializeField]
    protected bool useBgroundExtraProps = true;

    /// <summary>
    /// Applied in LoadBackgroundSceneRoutine to the chosen ScenePositions' backgroundObject, after
    /// all background objects of the scene have first been switched off.
    /// </summary>
    [SerializeField]
    protected bool useBGSceneBackgroundObject = true;

    [Header("ExtraScene")]
    /// <summary>
    /// The camera that was used on the last loaded background scene position.
    /// </summary>
    [SerializeField]
    protected Camera sceneCam = null;

    /// <summary>
    /// The avatar that was used on the last loaded background scene position.
    /// </summary>
    [SerializeField]
    protected Transform sceneAvatar = null;

    /// <summary>
    /// Bit mask of candidate background scenes. LoadBackgroundScene picks one flagged scene at
    /// random, and a value of 0 keeps the level in its own scene.
    /// </summary>
    [SerializeField]
    [BitMask]
    protected BackgroundScene backgroundScenes = 0;

    /// <summary>
    /// When set, the loaded scene's ScenePositions still have their cameras and background objects
    /// hidden, but none is chosen to place the avatar or the camera.
    /// </summary>
    [SerializeField]
    protected bool ignoreScenePositions = false;

    [Header("Level")]
    /// <summary>
    /// Sounds
    /// </summary>
    public LevelSounds levelSounds;

    /// <summary>
    /// Card lists and the panel prefab used by InitCardHolderPanel and SetAllowedCardTypes.
    /// </summary>
    public LevelCards levelCards;

    /// <summary>
    /// The wisp prefab to use if the level uses a wisp.
    /// </summary>
    public GameObject wispPrefab;

    /// <summary>
    /// The instance of the current wisp used in the level.
    /// </summary>
    protected GameObject trialInfoWisp;

    /// <summary>
    /// Lazily filled by WispInstance from trialInfoWisp, which ToggleTrialInfo creates from
    /// wispPrefab.
    /// </summary>
    Wisp _wisp;
    /// <summary>
    /// Returns null until ToggleTrialInfo has created trialInfoWisp. After that, the Wisp component
    /// is fetched once and cached.
    /// </summary>
    public Wisp WispInstance
    {
        get {
            if (_wisp == null && trialInfoWisp != null)
            {
                _wisp = trialInfoWisp.GetComponent<Wisp>();
            }
            return _wisp;
        }
    }

    /// <summary>
    /// Highlight object so that all levels don't need one.
    /// </summary>
    [SerializeField]
    private HighlightPool highlightPool;

    /// <summary>
    /// ItemParticles object so that all levels don't need one.
    /// </summary>
    public ItemParticles itemParticles;

    /// <summary>
    /// This object shows the instruction text for the current level.
    /// </summary>
    [Tooltip("This object shows the instruction text for the current level.")]
    public GameObject levelInstructionsText;

    /// <summary>
    /// Did the player skip this level?
    /// </summary>
    protected bool levelWasSkipped = false;
    /// <summary>
    /// Set by EndAndFailLevel so that ProcessLevelEnding skips CheckPassCriteria and reports a
    /// failure.
    /// </summary>
    bool levelNeedsToFail = false;
    /// <summary>
    /// True when the level lists training levels and the player has not passed it yet. Set in
    /// StartLevel and read by NeedTrainingLevel.
    /// </summary>
    bool trainingEnabled = false;
    /// <summary>
    /// Read from the ShowLevelSummary module parameter in InitLevel. False skips both loading and
    /// showing the summary.
    /// </summary>
    protected bool showLevelSummary = false;

    /// <summary>
    /// Info panel shown by ToggleTrialInfo (Ctrl+I), holding the rich text of the current targets.
    /// </summary>
    protected GameObject trialInfo;

    /// <summary>
    /// Copied from GameHandler.Instance.CurrentLevel in InitLevel. Most settings are read through
    /// it or through adaptation.levelSettings.
    /// </summary>
    protected internal GameLevel currentLevel;

    /// <summary>
    /// USe this for the score meter.
    /// </summary>
    protected internal ScoreMeterType scoreMeterType;
    /// <summary>
    /// The adaptation of the current level.
    /// </summary>
    public AdaptationBase adaptation { get; private set; }

    /// <summary>
    /// Set to null at StartLevel, after each trial in PostTrialFinishedListener and on abort. Many
    /// methods treat null as being between trials.
    /// </summary>
    public Trial activeTrial { get; set; }

    /// <summary>
    /// Stores the result of the current trial (before last answer) for logging purpose.
    /// </summary>
    public TrialResult trialResultBefore { get; set; }

    /// <summary>
    /// The full result of the current trial.
    /// </summary>
    public TrialResult trialResult
    {
        get
        {
            return _trialResult;
        }
        set
        {
            // Every assignment moves the old value into trialResultBefore, which is how
            // CorrectClicked, WrongClicked and RecordItemMistake tell a first answer from a later
            // one. ResetTrialValues writes the backing field directly so that both start at
            // Undetermined.
            trialResultBefore = _trialResult;
            _trialResult = value;
        }
    }

    /// <summary>
    /// Contains the number of correct answers in this level.
    /// </summary>
    protected internal short correctTrialsInLevel = 0;
    /// <summary>
    /// Contains the number of wrong answers in this level.
    /// </summary>
    protected internal short wrongTrialsInLevel = 0;

    /// <summary>
    /// Current position in the None, Running, Ending, StartingReward sequence. It is always changed
    /// through the levelState property, which checks the order.
    /// </summary>
    LevelState _levelState = LevelState.None;
    /// <summary>
    /// Static, so the loaded bubble prefab is shared by every BaseTrialGame instance once the first
    /// one has loaded it.
    /// </summary>
    private static GameObject levelInstructionsTextPrefab;

    /// <summary>
    /// Disables the level timeout counter.
    /// </summary>
    public bool pauseTimeOutTimer { get; set; }

    /// <summary>
    /// Testrobot prefab
    /// </summary>
    [SerializeField]
    protected TestRobot testRobotPrefab;
    /// <summary>
    /// Created on first activation in SetTestRobotActive and afterwards only enabled or disabled.
    /// </summary>
    protected TestRobot testRobotInstance;

    /// <summary>
    /// Additional coins awarded for the level.
    /// </summary>
    protected internal int BonusCoins { get; set; }

    /// <summary>
    /// The trial data collected at the end of the trial.
    /// </summary>
    private TrialResult _trialResult;

    /// <summary>
    /// Gets the hour glass used for timing the trial. Not playing it automatically.
    /// </summary>
    public HourGlass hourGlass { get; private set; }

    /// <summary>
    /// Parent GameObject of the score bar component, set in CreateIngameGUI. ProcessLevelEnding and
    /// AbortLevel check it for null before touching the bar.
    /// </summary>
    protected internal GameObject scoreBarObj;

    /// <summary>
    /// Stars, coins etc.
    /// </summary>
    protected internal ScoreBarSystem scoreBar;

    /// <summary>
    /// A coin collector showing how many coins will be collected.
    /// </summary>
    protected internal CoinCollector coinCollector;
    /// <summary>
    /// Read from the ScoreBarIgnoresPracticeTrials module parameter in CreateIngameGUI.
    /// </summary>
    protected bool scoreBarIgnoresPracticeTrials;

    private bool showTrialInfo = false;

    /// <summary>
    /// The pause between the item sounds of a trial instruction in seconds.
    /// </summary>
    protected internal float timeBetweenItemSounds = 0.5f;

    protected internal bool showExitButton = true;

    #region container class

    /// <summary>
    /// Inspector container. cardHolderPanel is filled at runtime by InitCardHolderPanel, and the ID
    /// lists are merged into the panel by SetAllowedCardTypes.
    /// </summary>
    [System.Serializable]
    public class LevelCards
    {
        /// <summary>
        /// Loaded from the Resources path 'CardHolderPanel' in InitCardHolderPanel when left empty.
        /// </summary>
        public GameObject cardHolderPanelPrefab;

        [HideInInspector]
        public CardHolderPanel cardHolderPanel;

        [SerializeField]
        public List<int> blacklistedCardIDs;

        [SerializeField]
        public List<int> whitelistedCardIDs;
    }
    #endregion

    #region TrialSystem
    /// <summary>
    /// Simple total time counter.
    /// Offset from Time.realtimeSinceStartup, takes module level pauses into account.
    /// </summary>
    public TrialTimeCounter trialTimeCounter { get; private set; }

    /// <summary>
    /// Time elapsed since the start of the level.
    /// This is calculated from the applicationTimer, so it is unscaled. The value is in seconds.
    /// </summary>
    public float TimeOutTime
    {
        // Accumulated in Update only while the game is unpaused, pauseTimeOutTimer is false and a
        // non-practice trial is active. TrialEndingListener pulls it back after very slow trials,
        // so it can be less than the wall time since the level started.
        get { return timeOutTimePrivate; }
        set
        {
            timeOutTimePrivate = value;
            // Negative assignments are clamped to 0, so the elapsed timeout time never goes below
            // zero.
            if (timeOutTimePrivate < 0f)
            {
                timeOutTimePrivate = 0f;
            }
        }
    }
    private float timeOutTimePrivate = 0;

    /// <summary>
    /// Playsounds on queue.
    /// </summary>
    public BaseSoundEngine trialSoundEngine { get; private set; }

    /// <summary>
    /// Has the stimuli already been replayed automatically on this trial.
    /// </summary>
    internal protected bool replayedStimuli = false;

    /// <summary>
    /// The number of times the player has played replay button, with right click counts
    /// </summary>
    protected int replayedStimuliWithRightButtonCount = 0;

    /// <summary>
    /// Count of replays requested through ReplayStimuli in the current trial. Automatic repeats are
    /// tracked separately in replayedStimuli.
    /// </summary>
    public int ReplayedStimuliCountWithButtonClicks
    {
        get { return replayedStimuliWithRightButtonCount; }
    }
    /// <summary>
    /// What is the current trial number
    /// </summary>
    internal short trialNumber { get; set; }

    /// <summary>
    /// Starts as Failed. ProcessLevelEnding overwrites it only on a pass, while SkipLevel,
    /// ProcessSkipping and AbortLevel set Cheated or Quit.
    /// </summary>
    private LevelResult levelResult = LevelResult.Failed;
    /// <summary>
    /// Collects log parameters during ending (end type, pass type, values and limits) and is handed
    /// to LevelResultEvent listeners.
    /// </summary>
    private List<LogEventParameter> levelResultParams = new List<LogEventParameter>();

    #endregion

    /// <summary>
    /// Guards the level's state sequence. An Aborted level throws on any further change, while
    /// out-of-order transitions into Running, Ending or StartingReward are only logged as errors
    /// and then applied anyway.
    /// </summary>
    LevelState levelState
    {
        get { return _levelState; }
        set
        {
            // Aborted is terminal: even setting Aborted again throws, which is why AbortLevel
            // returns early when the state is already Aborted.
            if (_levelState == LevelState.Aborted)
            {
                throw new InvalidOperationException("Cannot change state after abort");
            }

            switch (value)
            {
                case LevelState.None:
                    break;
                case LevelState.Running:
                    if (_levelState != LevelState.None)
                    {
                        Debug.LogError("Running must be called after None");
                    }
                    break;
                case LevelState.Ending:
                    if (_levelState != LevelState.Running)
                    {
                        Debug.LogError("Ending must be called after Running");
                    }
                    break;
                case LevelState.StartingReward:
                    if (_levelState != LevelState.Ending)
                    {
                        Debug.LogError("StartingReward must be called after Ending. Current state: " + _levelState);
                    }
                    break;
                case LevelState.Aborted:
                    break;
            }

            _levelState = value;
        }
    }

    /// <summary>
    /// Has the level been started?
    /// </summary>
    public bool levelStarted
    {
        // True from StartLevel onwards, since only the None state counts as not started.
        get { return _levelState != LevelState.None; }
    }

    /// <summary>
    /// Has the level ended?
    /// </summary>
    public bool levelEnded
    {
        // Ending, StartingReward and Aborted all count as ended. A level that never started is
        // neither started nor ended.
        get { return levelStarted && _levelState != LevelState.Running; }
    }

    /// <summary>
    /// Is there something causing the level animations to play (like hiding/showing objects)?
    /// </summary>
    internal virtual bool levelAnimPlaying
    {
        get { return _cinematicPlaying; }
        set { _cinematicPlaying = value; }
    }
    private bool _cinematicPlaying = false;

    /// <summary>
    /// Full screen loading animation shown from InitLevel until the level is ready. DelayedEnable
    /// or LoadBackgroundSceneRoutine then lets it shut.
    /// </summary>
    FullScreenLoadAnim loadAnim;

    /// <summary>
    /// Set while level instructions are shown, so that PlayLevelInstructionsAndStartTrial logs
    /// LevelInstructionEnd only when a start was logged.
    /// </summary>
    protected bool playingLevelInstructions = false;

    /// <summary>
    /// Default Resources path of the audio indicator. Start replaces it with the
    /// AudioIndicatorResourcePath module parameter, and an empty value disables the indicator.
    /// </summary>
    private string audioIndicatorResourcePath = "GUI/Pelican";

    protected bool enableAudioIndicatorInteraction = true;

    /// <summary>
    /// Shown by PlayLevelInstructions while instruction sounds play, and hidden again in their end
    /// callback.
    /// </summary>
    protected GameObject audioIndicatorObject;

    /// <summary>
    /// Async request started by LoadLevelSummaryRoutine during InitLevel, so the summary is loading
    /// while the level is played.
    /// </summary>
    ResourceRequest levelSummaryAsyncLoad;
    GameObject levelSummaryObj;
    LevelSummaryBase levelSummary;
    /// <summary>
    /// Set when any step of the summary load fails. IsLevelSummaryReady treats it like a finished
    /// load, so ShowLevelSummaryRoutine stops waiting.
    /// </summary>
    bool levelSummaryError;

    /// <summary>
    /// Shared result object. The coin collector receives this same instance in InitLevel, the
    /// ending code fills in pass state, reward coins and fail reasons, and the level summary
    /// displays it.
    /// </summary>
    LevelResultStats resultStats = new LevelResultStats();
    /// <summary>
    /// One countdown per mouse click made while no trial accepted answers. Update adds 10 seconds
    /// per click and drops entries that fall below zero, so the list length is the number of such
    /// clicks in roughly the last 10 seconds.
    /// </summary>
    List<float> clickedOutsideTrialCount = new List<float>();

    /// <summary>
    /// Set by OnPause when the trial pause timeout was exceeded. Update performs the cancel on its
    /// next frame.
    /// </summary>
    private bool delayedAutoTrialCancel = false;

    /// <summary>
    /// Remembered from DoLevelSkip. ProcessSkipping then records 10 correct and 0 wrong answers for
    /// the level.
    /// </summary>
    private bool superSkip = false;

    /// <summary>
    /// Total extra trials granted to speed clickers in WrongClicked. Grants stop once this reaches
    /// 15 or more.
    /// </summary>
    private int extraTrialsForSpeedClickersGiven = 0;

    /// <summary>
    /// The time the level has been played in unscaled realtime.
    /// </summary>
    private float levelStartedTime = 0;

    // Adaptation
    
    MiniLogger minilogger;
    /// <summary>
    /// Per-answer speed clicking scores. DetermineSpeedClicking averages the newest seven entries.
    /// </summary>
    List<float> speedClickingCollector = new List<float>();

    /// <summary>
    /// Auto pause is refused once the level has ended and while trial sounds are playing. Without a
    /// sound engine it is always allowed.
    /// </summary>
    public override bool CanAutoPause
    {
        get
        {
            if (levelEnded)
            {
                return false;
            }
            if (trialSoundEngine == null)
            {
                return true;
            }
            return !trialSoundEngine.IsPlaying();
        }
    }

    /// <summary>
    /// Gets a level to play when the module is started without a current level.
    /// </summary>
    public abstract GameLevel GetLevelForTesting();

    /// <summary>
    /// Generates the items of the next trial.
    /// </summary>
    protected internal abstract List<TrialItem> GenerateTrial();

    #region Initialisation
    /// <summary>
    /// Awake runs InitLevel, which disables this component. Unity then defers Start until the
    /// component is enabled again after StartLevel, so Start can rely on currentLevel, adaptation
    /// and the behaviours already being set.
    /// </summary>
    protected virtual void Awake()
    {
        // Lets the scene run on its own: the subclass's GetLevelForTesting supplies a level when
        // no current level was set before this module loaded.
        if (GameHandler.Instance.CurrentLevel == null)
        {
            Debug.Log("No current level, starting level with test values");
            GameHandler.Instance.InitLevel(GetLevelForTesting());
        }
        InitLevel();
    }

    /// <summary>
    /// Setup order matters: behaviours are resolved before the time counter and the loading
    /// animation, and the background scene is started last because its routine calls StartLevel.
    /// Every path ends in StartLevel and enabled being set back to true, except when no background
    /// scene can be loaded, which aborts the level.
    /// </summary>
    protected void InitLevel()
    {
        // Disable game start until the level is fully initialized
        enabled = false;

        currentLevel = GameHandler.Instance.CurrentLevel;

        // The adaptation object comes from GameHandler and receives a back reference to this game
        // through baseTrialGame.
        adaptation = GameHandler.Instance.adaptation;
        adaptation.baseTrialGame = this;

        // rightLowerLayout is the parent of the coin collector created here and of the score bar
        // created in CreateIngameGUI.
        rightLowerLayout = GameObject.Find("rightlayout");
        if (rightLowerLayout == null)
        {
            Debug.LogError("Could not find 'rightlayout', it should be in Level uGUI Holder/Canvas!");
        }

        showLevelSummary = GetModuleParam<bool>(BaseModuleParams.ShowLevelSummary, true);

        // Each level instantiates its own TrialSoundEngine from Resources. Trial instructions,
        // replays and level instructions are queued on it, separately from SoundEngine.Instance,
        // which plays feedback sounds.
        GameObject trialSoundEngineObject = Resources.Load("TrialSoundEngine") as GameObject;
        GameObject tso = Instantiate(trialSoundEngineObject);
        trialSoundEngine = tso.GetComponent<BaseSoundEngine>();

        trialCountBehaviour = gameObject.AddOrGetComponent<TrialCountBehaviour>();
        trialCountBehaviour.Initialize();

        InitItemFactory();

        SetTrialBehaviour();
        SetItemBehaviour();

        trialTimeCounter = new TrialTimeCounter();

        // The loading animation is shown fully and held open. PreventShutting is undone by
        // AllowShutting in DelayedEnable or LoadBackgroundSceneRoutine.
        loadAnim = CreateLoadingAnimation();
        loadAnim.ShowFully();
        loadAnim.PreventShutting();

        // The summary prefab loads in parallel with play, and only when both the global summary
        // type and the module parameter allow a summary.
        if (GameSettings.rewardSettings.levelSummary != Reward.LevelSummaryType.None && showLevelSummary)
        {
            // Start loading level summary during the level
            StartCoroutine(LoadLevelSummaryRoutine());
        }

        // CollectCoins levels get a CoinCollector under the right layout. coinsPerAnswer defaults
        // to 1 and is replaced by the level's reward parameter when that parses as an integer; for
        // example, '3' gives 3 coins per answer.
        if (this.adaptation.RewardType == Reward.RewardType.CollectCoins)
        {
            GameObject coinCollectorObj = Instantiate(Resources.Load<GameObject>("CoinCollector"));
            coinCollectorObj.transform.SetParent(rightLowerLayout.transform, false);
            coinCollector = coinCollectorObj.GetComponentInChildren<CoinCollector>();
            coinCollector.resultStats = resultStats;
            coinCollector.coinsPerAnswer = 1;
            int tokensPerResult = 0;

            if (int.TryParse(currentLevel.settings.rewardSettings.rewardParameter, out tokensPerResult))
            {
                coinCollector.coinsPerAnswer = tokensPerResult;
            }
        }

        // Without a background scene, the level starts one frame later in DelayedEnable. With one,
        // LoadBackgroundSceneRoutine starts it after the scene has loaded.
        if (!LoadBackgroundScene())
        {
            StartCoroutine(DelayedEnable());
        }
    }

    /// <summary>
    /// Waits one frame, then closes the loading animation, starts the level and re-enables the
    /// component, which also lets Unity run Start.
    /// </summary>
    IEnumerator DelayedEnable()
    {
        yield return null;

        if(loadAnim != null)
        {
            loadAnim.AllowShutting();
            loadAnim.ShutDown();
        }

        StartLevel();
        enabled = true;
    }

    /// <summary>
    /// Init the item factory (create from component or create another one).
    /// </summary>
    protected virtual void InitItemFactory()
    {
        // Uses the inspector reference first and otherwise a BaseItemFactory on this object. The
        // factory may stay null, which HasIngameItems and HideTrialItemsAfterDelay check.
        if (trialItemFactory == null)
        {
            trialItemFactory = GetComponent<BaseItemFactory>();
        }
    }

    private FullScreenLoadAnim CreateLoadingAnimation() {
       return Ekapeli.EkapeliInstance.GetLoadingAnimation();
    }
    #endregion

    /// <summary>
    /// Cleanup is skipped when the whole game is exiting. Otherwise the time counter is disposed,
    /// the pause listener is removed under the same condition StartLevel used to add it, and any
    /// game-caused pause is released.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (!Game.Exited && Game.Instance != null)
        {
            if (trialTimeCounter != null)
            {
                trialTimeCounter.Dispose();
                trialTimeCounter = null;
            }

            if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0)
            {
                Game.Instance.PauseEvent -= OnPause;
            }

            Game.SetPaused(false, PauseCause.game);
        }
    }

    /// <summary>
    /// Overrides a level sound only when a path is given, so an empty module parameter keeps the
    /// clip assigned in the inspector.
    /// </summary>
    void SetItemSound(string soundPath, ref AudioClip targetClip)
    {
        if (!string.IsNullOrEmpty(soundPath))
        {
            targetClip = BaseSoundEngine.LoadClip(soundPath);
        }
    }

    /// <summary>
    /// Wraps a single loaded clip in a newly created SoundSet, replacing any SoundSet assigned in
    /// the inspector.
    /// </summary>
    void SetItemSound(string soundPath, ref SoundSet targetClip)
    {
        if (!string.IsNullOrEmpty(soundPath))
        {
            targetClip = ScriptableObject.CreateInstance<SoundSet>();
            targetClip.sounds = new AudioClip[] { BaseSoundEngine.LoadClip(soundPath) };
        }
    }

    /// <summary>
    /// Everything to do before the module starts running. 
    /// </summary>
    protected virtual void StartLevel()
    {
        // Stops leftover sounds from the previous module. StartLevel is reached from DelayedEnable
        // or LoadBackgroundSceneRoutine, before Start runs.
        SoundEngine.Instance.StopAllSounds();
        Debug.Log("Started level " + currentLevel.FullName);

        // Used only for the duration line logged in ProcessLevelEnding.
        levelStartedTime = Time.realtimeSinceStartup;

        // Mini logs feed speed clicking detection, the median answer time and adaptation's
        // EndAdaptation. Demo levels never get one, so those consumers see null.
        if (GameSettings.logging.miniLogs && currentLevel.analysisSettings.levelIntention != LevelIntention.DEMO)
        {
            minilogger = new MiniLogger();
            minilogger.Initialize(ModuleTime.instance.currentModuleStartTimeUnix);
        }

        levelWasSkipped = false;

        // The only transition from None to Running.
        levelState = LevelState.Running;

        string trainingLevels = currentLevel.settings.trainingLevels;

        // Training is possible only when the level lists training levels and the player has not
        // already passed it.
        trainingEnabled = false;
        if (trainingLevels != null && trainingLevels.Length > 0)
        {
            trainingEnabled = true;
        }

        if (PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel))
        {
            trainingEnabled = false;
        }

        activeTrial = null;

        // The predicted trial count is taken before any trial runs and is later logged in Start.
        adaptation.predictedTrialCount = trialCountBehaviour.GetTrialsLeft(true);

        // An optional LightmapManager can resample the scene lighting and pick a random lighting
        // setup on each level start.
        LightmapManager lm = FindObjectOfType<LightmapManager>();
        if (lm != null)
        {
            if (lm.sampleSceneLighting)
            {
                lm.GrabSceneLighting (true);
            }
            if (lm.chooseRandomLighting)
            {
                lm.ActiveLightingIndex = UnityEngine.Random.Range (0, lm.lightingSetups.Count);
            }
        }        

        // Subscribe to pauses that may be used to automatically abort the level or trial

        if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0)
        {
            // Only levels with a level or trial pause timeout listen to pauses. OnDestroy removes
            // the listener under the same condition.
            Game.Instance.PauseEvent += OnPause;
        }
    }

    /// <summary>
    /// Called from Update after a trial pause timeout. Canceled is not CorrectOnFirst, so if
    /// UpdateTrialCounters runs for this trial it counts the trial as wrong.
    /// </summary>
    protected virtual void CancelTrial()
    {
        Debug.Log(string.Format("Aborting trial automatically, pause time {0} is greater than limit of {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));

        if (GameSettings.logging.fullLogs)
        {
            LogEventParameter pauseTimeoutLogged = new LogEventParameter("pauseTime", string.Format("{0} > {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));
            GameLogger.instance.LogTrialEvent(GameLogEventType.AutoAbort, pauseTimeoutLogged);
        }

        trialResult = TrialResult.Canceled;
        trialBehaviour.EndTrial();
    }

    /// <summary>
    /// Pause listener. Subclasses see every pause change through OnPauseInternal. The timeout
    /// checks run only when the game is resumed during a running level, comparing the trial
    /// counter's pauseTime and the module's latestPauseTime, in seconds, against the limits.
    /// </summary>
    protected void OnPause(bool value, PauseCause cause)
    {
        OnPauseInternal(value, cause);

        if (value || levelEnded)
        {
            return;
        }

        bool cancelTrial = false;
        bool cancelLevel = false;

        // Check trial pause timeout
        if (currentLevel.settings.passSettings.trialPauseTimeout > 0 && !value && !levelEnded && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
        {
            // Example: with a trialPauseTimeout of 30, resuming after a 45 second pause inside an
            // active trial marks the trial for cancelling.
            if (trialTimeCounter.pauseTime.TotalSeconds > currentLevel.settings.passSettings.trialPauseTimeout)
            {
                cancelTrial = true;
            }
        }

        // Check level pause timeout
        if (currentLevel.settings.passSettings.levelPauseTimeout > 0 && !levelEnded && !value)
        {
            if (ModuleTime.instance.latestPauseTime.TotalSeconds > currentLevel.settings.passSettings.levelPauseTimeout)
            {
                Debug.Log(string.Format("Aborting level automatically, pause time {0} is greater than limit of {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));

                if (GameSettings.logging.fullLogs)
                {
                    LogEventParameter pauseTimeoutLogged = new LogEventParameter("pauseTime", string.Format("{0} > {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));
                    GameLogger.instance.LogLevelEvent(GameLogEventType.AutoAbort, pauseTimeoutLogged);
                }

                cancelLevel = true;
            }
        }

        // A level abort takes priority over a trial cancel. The level selector is started unless
        // the game will exit after this pause.
        if (cancelLevel)
        {
            AbortLevel(!Ekapeli.EkapeliInstance.ShouldExitAfterCurrentPause());
        }
        else if (cancelTrial)
        {
            // Cancel the trial later so that the text bubble players won't ruin the cancel
            delayedAutoTrialCancel = true;
        }
    }

    /// <summary>
    /// Empty hook for subclasses, called on every pause and resume before the timeout checks.
    /// </summary>
    protected virtual void OnPauseInternal(bool value, PauseCause cause)
    {
    }

    /// <summary>
    /// Loads a background scene using additive scene loading.
    /// This function does nothing if the scenes bitmask value is 0.
    /// </summary>
    /// <returns>True if a scene was loaded, false otherwise.</returns>
    private bool LoadBackgroundScene()
    {
        if (backgroundScenes == 0)
        {
            return false;
        }

        // GetFlaggedScenes turns the bit mask into a list of the flagged scenes.
        List<BackgroundScene> sceneList = backgroundScenes.GetFlaggedScenes();

        if (sceneList.Count <= 0)
        {
            return false;
        }

        string loadableSceneName = null;

        // Picks random scenes until one is included in the build, removing each one that is not,
        // so each flagged scene is tried at most once. Example: if only one of three flagged
        // scenes is in the build, up to two others are removed before it is reached.
        while (sceneList.Count > 0)
        {
            // Get a random scene from the list (don't use extension method, because the scenes have a value assigned to them)
            int index = UnityEngine.Random.Range(0, sceneList.Count);
            loadableSceneName = sceneList[index].ToString();

            if (Application.CanStreamedLevelBeLoaded(loadableSceneName))
            {
                break;
            }

            Debug.LogError("Background scene " + loadableSceneName + " not included!");
            
            sceneList.RemoveAt(index);
            loadableSceneName = null;
        }

        // No scene could be loaded. The level is aborted and true is returned, so InitLevel does
        // not also start DelayedEnable.
        if (string.IsNullOrEmpty(loadableSceneName))
        {
            Debug.LogError("Could not load any background scene!");
            AbortLevel();
            return true;
        }

        if (Game.IsDebugBuild)
        {
            Debug.Log("Load background scene " + loadableSceneName);
        }

        StartCoroutine(LoadBackgroundSceneRoutine(loadableSceneName));
        return true;
    }

    /// <summary>
    /// Loads the scene additively and makes it the active scene. Every ScenePositions in the scene
    /// first has its camera and background object switched off; then one random position places the
    /// avatar and either activates its own camera or moves sceneCam. The level starts afterwards,
    /// and BackgroundSceneLoaded runs once the loading animation has faded out.
    /// </summary>
    private IEnumerator LoadBackgroundSceneRoutine(string sceneName)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        yield return async;

        Scene bgScene = SceneManager.GetSceneByName(sceneName);
        // In Unity, the active scene receives newly created GameObjects and supplies the lighting
        // settings.
        SceneManager.SetActiveScene(bgScene);

        ScenePositions[] scenes =  FindObjectsOfType<ScenePositions>();
        List<ScenePositions> availablePositions = new List<ScenePositions>();

        if(!ignoreScenePositions)
            availablePositions.AddRange(scenes);

        for (int i = 0; i < scenes.Length; i++)
        {
            if (scenes[i].sceneCamera != null)
                scenes[i].sceneCamera.gameObject.SetActive(false);
            if (scenes[i].backgroundObject != null)
                scenes[i].backgroundObject.SetActive(false);
        }

        if (availablePositions.Count > 0)
        {
            ScenePositions selectedPosition = availablePositions[UnityEngine.Random.Range(0, availablePositions.Count)];

            if (sceneAvatar != null)
            {
                LoadPosition(sceneAvatar.transform, selectedPosition.avatarPos);

                // With reparentAvatar set, the avatar keeps its world pose under avatarPos, and
                // its local scale is multiplied per axis by avatarPos' local scale. For example,
                // an avatarPos scale of 2 and an avatar scale of 0.5 give a local scale of 1.
                if (selectedPosition.reparentAvatar)
                {
                    sceneAvatar.transform.SetParent(selectedPosition.avatarPos, true);
                    sceneAvatar.transform.localScale = new Vector3(selectedPosition.avatarPos.localScale.x * sceneAvatar.transform.localScale.x,
                                                                    selectedPosition.avatarPos.localScale.y * sceneAvatar.transform.localScale.y,
                                                                    selectedPosition.avatarPos.localScale.z * sceneAvatar.transform.localScale.z);
                }
            }

            if (selectedPosition.extraProps != null)
            {
                selectedPosition.extraProps.SetActive(useBgroundExtraProps);
            }

            if (selectedPosition.backgroundObject != null)
            {
                selectedPosition.backgroundObject.SetActive(useBGSceneBackgroundObject);
            }

            // A position with its own camera replaces sceneCam and deactivates the previous
            // camera. Otherwise an active sceneCam is moved to cameraPos.
            if (selectedPosition.sceneCamera != null)
            {
                selectedPosition.sceneCamera.gameObject.SetActive(true);
                if (sceneCam != null)
                {
                    sceneCam.gameObject.SetActive(false);
                }
                sceneCam = selectedPosition.sceneCamera;
            }
            else if (sceneCam != null && sceneCam.gameObject.activeInHierarchy)
            {
                LoadPosition(sceneCam.transform, selectedPosition.cameraPos);
            }
        }
        else if (scenes[0].extraProps != null)
        {
            // When no position can be chosen, only the extra props of the first ScenePositions
            // found are toggled.
            scenes[0].extraProps.SetActive(useBgroundExtraProps);
        }

                
        // StartLevel runs before the component is enabled, so Start and Update see a Running
        // level.
        StartLevel();
        enabled = true;

        if (loadAnim != null)
        {
            // The listener clears itself before shutting the animation, so BackgroundSceneLoaded
            // runs once per fade.
            loadAnim.animDoneListener = () =>
            {
                BackgroundSceneLoaded();
                loadAnim.animDoneListener = null;
                loadAnim.ShutDown();
            };
            loadAnim.AllowShutting();
            loadAnim.FadeOut();
        }
        else
        {
            BackgroundSceneLoaded();
        }
    }

    /// <summary>
    /// Default continuation after the background scene: play the level instructions, then start the
    /// first trial. Subclasses can override it.
    /// </summary>
    protected virtual void BackgroundSceneLoaded()
    {
        PlayLevelInstructionsAndStartTrial();
    }

    /// <summary>
    /// Moves and rotates a transform to the given position transform.
    /// </summary>
    private void LoadPosition(Transform trans, Transform position)
    {
        trans.position = position.position;
        trans.rotation = position.rotation;
    }

    /// <summary>
    /// Creates the ingame GUI, hour glass, sounds, highlights and buttons of the level.
    /// </summary>
    protected virtual void Start()
    {
        // Start runs after StartLevel because the component stays disabled until then. The score
        // meter type is read before building the GUI that depends on it.
        scoreMeterType = adaptation.ScoreMeterType;

        CreateIngameGUI();

        // At most one hour glass is created. A trial timeout hour glass takes precedence; a level
        // timeout one is created and started only when there is no trial timeout. Both start
        // hidden.
        if (adaptation.levelSettings.trialSettings.hourglassVisible)
        {
            if (adaptation.levelSettings.trialSettings.trialTimeout > 0)
            {
                hourGlass = new HourGlass(HourGlass.HourGlassType.TrialTimeout);
                hourGlass.visible = false;
            }

            if (hourGlass == null && adaptation.levelSettings.passSettings.levelTimeOut > 0)
            {
                hourGlass = new HourGlass(HourGlass.HourGlassType.LevelTimeout);
                hourGlass.StartHourglass(adaptation.levelSettings.passSettings.levelTimeOut);
                hourGlass.visible = false;
            }
        }

        // The module parameter overrides the default path. A loaded indicator starts inactive and
        // is shown by PlayLevelInstructions while instruction sounds play.
        audioIndicatorResourcePath = GetModuleParam(BaseModuleParams.AudioIndicatorResourcePath, audioIndicatorResourcePath);
        if (!string.IsNullOrEmpty(audioIndicatorResourcePath))
        {
            UnityEngine.Object resourceObj = Resources.Load(audioIndicatorResourcePath);
            if (resourceObj != null)
            {
                audioIndicatorObject = Instantiate(resourceObj) as GameObject;
                audioIndicatorObject.SetActive(false);

                enableAudioIndicatorInteraction = GetModuleParam(BaseModuleParams.EnableAudioIndicatorInteraction, enableAudioIndicatorInteraction);
                // With interaction disabled, the indicator is made unclickable, and every child
                // Button, including inactive ones, is made non-interactable and disabled.
                if (!enableAudioIndicatorInteraction)
                {
                    audioIndicatorObject.SetClickable(false);
                    Button[] buttons = audioIndicatorObject.GetComponentsInChildren<Button>(true);
                    if (buttons != null)
                    {
                        foreach (Button b in buttons)
                        {
                            b.interactable = false;
                            b.enabled = false;
                        }
                    }
                }
            }
        }

        // Module parameters can replace the four feedback sounds. Empty strings keep the inspector
        // values.
        SetItemSound(GetModuleParam(BaseModuleParams.ItemClickedSound, string.Empty), ref levelSounds.itemClickedSound);
        SetItemSound(GetModuleParam(BaseModuleParams.CorrectOnFirstItemSound, string.Empty), ref levelSounds.correctOnFirstSound);
        SetItemSound(GetModuleParam(BaseModuleParams.CorrectItemSound, string.Empty), ref levelSounds.correctItemSound);
        SetItemSound(GetModuleParam(BaseModuleParams.WrongItemSound, string.Empty), ref levelSounds.wrongItemSound);

        // The highlight pool and item particles are instantiated from Resources only when the
        // level does not already provide them.
        if (highlightPool == null)
        {
            GameObject highlightObj = Resources.Load("highlight/HighlightPool") as GameObject;
            highlightPool = Instantiate(highlightObj).GetComponent<HighlightPool>();
        }

		if (itemParticles == null)
        {
            GameObject itemParticlesObj = Resources.Load("ItemParticles") as GameObject;
            itemParticles = Instantiate(itemParticlesObj).GetComponent<ItemParticles>();
        }

        // A TrialSkipBehaviour is added only when a trial timeout or a skip button time is
        // configured.
        float trialTimeout = GetModuleParam(BaseModuleParams.TrialTimeOut, 0);
        float trialSkipButtonTime = GetModuleParam(BaseModuleParams.TrialSkipButtonTime, 0);
        if (trialTimeout > 0 || trialSkipButtonTime > 0)
        {
            TrialSkipBehaviour trialSkipBehaviour = gameObject.AddComponent<TrialSkipBehaviour>();
            trialSkipBehaviour.Init(trialTimeout, trialSkipButtonTime);
        }

        // The exit button is looked up in the scene by name and otherwise instantiated from
        // Resources.
        if (exitButton == null)
        {
            exitButton = GameObject.Find("LevelExitButton");

            if (exitButton == null)
            {
                GameObject exitButtonPrefab = Resources.Load<GameObject>("GUI/LevelExitButton");
                exitButton = Instantiate(exitButtonPrefab);
            }
        }

        // A score bar that acts as the replay button takes that role, and the lookup below is
        // skipped.
        if (scoreBar != null && scoreBar.scoreBarActsAsReplayButton)
        {
            replayButton = scoreBarObj;
        }

        // Lookup order: a 'ReplayButton' child of the uGUI holder, then any object named
        // 'ReplayButton', then a new instance from Resources renamed to match.
        if (replayButton == null)
        {
            GameObject uGUIHolder = GUIHandler.FindUGUIHolder();
            if(uGUIHolder != null)
            {
                Transform btnTransform = uGUIHolder.transform.FindTransformInChildren("ReplayButton");
                replayButton = btnTransform != null ? btnTransform.gameObject : null;
            }

            if (replayButton == null)
                replayButton = GameObject.Find("ReplayButton");

            if (replayButton == null)
            {
                replayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
                replayButton.name = "ReplayButton";
            }
        }

        // Clicks on the button go through ReplayStimuli, which enforces the allowed replay count.
        replayButton.GetComponent<Button>().onClick.AddListener(ReplayStimuli);        

        InitCardHolderPanel();

        // Level started listeners run only after the GUI, sounds and buttons exist.
        GameHandler.Instance.CallLevelStartedEvent();

        // With full logs, the predicted trial count is added to the LevelStart event, and
        // assessment levels also log their adaptation parameters.
        if (GameSettings.logging.fullLogs)
        {
            if (this.adaptation.predictedTrialCount > 0)
            {
                LogEventParameter lep = new LogEventParameter("predictedTrialCount", this.adaptation.predictedTrialCount);
                GameLogger.instance.AddLevelEventParameter(GameLogEventType.LevelStart, lep);
            }

            if (this.adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
            {
                var logParams = this.adaptation.levelSettings.adaptationSettings.GetLoggableAdaptationParams();
                if (logParams != null && logParams.Count > 0)
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.AdaptationParams, logParams);
                }
            }
        }
    }

    /// <summary>
    /// Gets a trial behaviour from this item or creates one if this object has no trial behaviour.
    /// </summary>
    private void SetTrialBehaviour()
    {
        // Resolution order: inspector reference, then a component on this object, then a new
        // BaseTrialBehaviour.
        if (_trialBehaviour == null)
        {
            _trialBehaviour = GetComponent<BaseTrialBehaviour>();
        }
        if (_trialBehaviour == null)
        {
            if (Game.IsDebugBuild)
            {
                Debug.LogWarning("No trial behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
            }
            _trialBehaviour = gameObject.AddComponent<BaseTrialBehaviour>();
        }

        // Initialize receives the module settings before any trial events are subscribed.
        _trialBehaviour.Initialize(currentLevel.settings.moduleSettings);

        // These four events connect the trial behaviour back to this class. TrialActive shows the
        // replay button; TrialEnding updates adaptation, the timeout and the score bar;
        // TrialFinished adds times to analysis data; PostTrialFinished clears the trial and checks
        // the level timeout.
        trialBehaviour.trialEvents.TrialActiveEvent += TrialActiveListener;
        trialBehaviour.trialEvents.TrialEndingEvent += TrialEndingListener;
        trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinishedListener;
        trialBehaviour.trialEvents.PostTrialFinishedEvent += PostTrialFinishedListener;
    }

    /// <summary>
    /// Gets a item behaviour from this item or creates one if this object has no item behaviour.
    /// </summary>
    private void SetItemBehaviour()
    {
        // Same resolution order as SetTrialBehaviour, falling back to a new BaseItemBehaviour.
        if (_itemBehaviour == null)
        {
            _itemBehaviour = GetComponent<BaseItemBehaviour>();
        }
        if (_itemBehaviour == null)
        {
            if (Game.IsDebugBuild)
            {
                Debug.LogWarning("No item behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
            }
            _itemBehaviour = gameObject.AddComponent<BaseItemBehaviour>();
        }
    }

    /// <summary>
    /// Initializes the cardholder panel.
    /// </summary>
    protected virtual void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.HORIZONTAL) 
    {
        // The panel appears only in normal levels, when in-game cards are enabled globally and the
        // player owns at least one in-game card.
        if (adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.LEVEL && (GameSettings.cardSettings.availableCardCategories & CardCategory.INGAME) != 0)
        {
            PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            List<CardInfo> ingameCards = inventory.GetCardsOfCategory(CardCategory.INGAME);
            if (ingameCards != null && ingameCards.Count > 0)
            {
                if (levelCards.cardHolderPanelPrefab == null)
                {
                    levelCards.cardHolderPanelPrefab = Resources.Load("CardHolderPanel") as GameObject;
                }

                if (levelCards.cardHolderPanelPrefab != null)
                {
                    GameObject cardHolderGameObject = Instantiate(levelCards.cardHolderPanelPrefab);
                    levelCards.cardHolderPanel = cardHolderGameObject.GetComponent<CardHolderPanel>();
                    if (levelCards.cardHolderPanel == null)
                    {
                        Debug.LogError("CardHolderPanel not found!");
                    }
                    else
                    {
                        SetAllowedCardTypes(levelCards.cardHolderPanel);
                        levelCards.cardHolderPanel.orientation = panelOrientation;
                        cardHolderGameObject.SetActive(true);
                    }
                }
            }
        }
    }
        
    /// <summary>
    /// Adds the module-level and inspector blacklists and the inspector whitelist to the panel. The
    /// card ID added last depends on whether the level has a level timeout.
    /// </summary>
    private void SetAllowedCardTypes(CardHolderPanel panel)
    {
        if (currentLevel.settings.moduleSettings.blacklistedCardIDs != null)
        {
            for (int i = 0; i < currentLevel.settings.moduleSettings.blacklistedCardIDs.Count; i++)
            {
                int id = currentLevel.settings.moduleSettings.blacklistedCardIDs[i];
                panel.BlacklistedCardIDs.Add(id);
            }
        }

        for (int i = 0; i < levelCards.blacklistedCardIDs.Count; i++)
        {
            int id = levelCards.blacklistedCardIDs[i];
            panel.BlacklistedCardIDs.Add(id);
        }

        for (int i = 0; i < levelCards.whitelistedCardIDs.Count; i++)
        {
            int id = levelCards.whitelistedCardIDs[i];
            panel.WhitelistedCardIDs.Add(id);
        }

        // Cannot cancel in a level without levelTimeout
        if (adaptation.levelSettings.passSettings.levelTimeOut <= 0)
        {
            panel.BlacklistedCardIDs.Add(-1673905632);
        }
        // If there are any specific cards, always make Cancel one of them
        else if (panel.WhitelistedCardIDs.Count > 0)
        {
            panel.WhitelistedCardIDs.Add(-1673905632);
        }
    }

    /// <summary>
    /// Uses the background named in the level settings, or a generated one when none is named.
    /// </summary>
    protected void UseTemplateBackground()
    {
        string bg = adaptation.levelSettings.background;
        if(bg != null)
        {
            BackgroundSelector.SelectBackground(bg);
        }
        else
        {
            BackgroundSelector.GenerateBackground();
        }
    }

    /// <summary>
    /// An optional FeedbackTestSettings component on this object can modify the given level.
    /// </summary>
    protected void ApplyFeedbackTestSettings(GameLevel level)
    {
        FeedbackTestSettings settings = GetComponent<FeedbackTestSettings>();
        if(settings != null)
        {
            settings.ApplySettings(level);
        }
    }

    /// <summary>
    /// Called once per frame while the module is running.
    /// </summary>
    protected virtual void Update()
    {
        // Nothing runs while the game exits, while a module is loading or after the level ended.
        // Otherwise keyboard shortcuts, the automatic replay, outside-click tracking, the timeout
        // timer, the hour glass and a pending trial cancel are handled in that order.
        if (Game.Exited || Game.Instance.IsLoadingNextModule)
        {
            return;
        }

        if (levelEnded)
        {
            return;
        }

        HandleKeyboardInput();
        HandleAutomatedRepeat();

        // A click counts as outside a trial while no trial is active or the trial is starting,
        // ending or finished. Each such click adds a 10 second countdown for
        // DetermineSpeedClicking.
        if (!Game.Paused)
        {
            if (activeTrial == null || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Starting || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    clickedOutsideTrialCount.Add(10);
                }
            }
        }

        // Iterating backwards allows RemoveAt inside the loop. The countdowns use scaled
        // deltaTime, so they do not advance while the time scale is zero.
        for (int j = clickedOutsideTrialCount.Count - 1; j >= 0; j--)
        {
            clickedOutsideTrialCount[j] -= Time.deltaTime;
            if (clickedOutsideTrialCount[j] < 0)
            {
                clickedOutsideTrialCount.RemoveAt(j);
            }
        }


        // The level timeout advances in unscaled time only during unpaused, non-practice trials,
        // and not while instructions have paused it.
        if (!Game.Paused && !pauseTimeOutTimer && activeTrial != null && !activeTrial.practiceTrial)
        {
            TimeOutTime += Time.unscaledDeltaTime;
        }

        // A trial timeout hour glass shows TimeOutTime every frame.
        if (hourGlass != null && hourGlass.Type == HourGlass.HourGlassType.TrialTimeout)
        {
            hourGlass.CurrentTime = TimeOutTime;
        }

        if (delayedAutoTrialCancel)
        {
            // Check if the trial is no longer playing, player might have clicked something

            if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished)
            {
                Debug.Log("Trial already ending/finished - canceling delayed cancel");
            }
            else if(CanCancelTrial())
            {
                CancelTrial();
            }

            // The flag is cleared whichever branch ran, so a cancel blocked by animations or a
            // non-active trial is dropped rather than retried.
            delayedAutoTrialCancel = false;
        }
    }

    /// <summary>
    /// A trial can be cancelled only while it is Active and neither level nor trial animations are
    /// playing.
    /// </summary>
    protected bool CanCancelTrial()
    {
        return !levelAnimPlaying && !trialBehaviour.trialAnimPlaying && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;
    }

    /// <summary>
    /// Forces the level to end, stopping any sound and coroutines. Use when level end animation is interrupted.
    /// </summary>
    internal protected void ForceLevelEnd()
    {
        // Valid only once the level has ended. It stops this component's coroutines, both sound
        // engines and all tweens, then jumps straight to StartReward, skipping the ending
        // animation and the summary.
        if (levelEnded)
        {
            Debug.Log("Forcing level end");

            StopAllCoroutines();
            trialSoundEngine.StopAllSounds(false);
            SoundEngine.Instance.StopAllSounds(false);

            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopAllTweens(false);
            }

            if (levelState == LevelState.Running)
            {
                levelState = LevelState.Ending;
            }

            StartReward();
        }
        else
        {
            Debug.LogError("Level not ended, cannot force yet");
        }
    }

    /// <summary>
    /// Forces a failure: the flag makes ProcessLevelEnding skip the pass criteria, and all menus
    /// are closed before ending.
    /// </summary>
    internal protected void EndAndFailLevel()
    {
        levelNeedsToFail = true;

        MenuManager.Instance.CloseAllMenus();

        EndLevel(0.5f);
    }
    
    /// <summary>
    /// Entry point for every normal ending; a second call after the level has ended only logs an
    /// error. The state moves to Ending before ProcessLevelEnding. The animation, summary and
    /// reward run in EndLevelInternal only when ProcessLevelEnding returns true, because a skip has
    /// already started the reward itself.
    /// </summary>
    internal protected virtual void EndLevel(float waitTime = 0.5f)
    {
        ErrorLog.LogWithoutConsole("End level");
        if (levelEnded)
        {
            Debug.LogError("Level already ended");
            return;
        }

        levelState = LevelState.Ending;

        // Reset so that a pass must be set again by CheckPassCriteria or ProcessSkipping.
        resultStats.levelPassed = false;

        bool cancelled = ProcessLevelEnding();

        if (cancelled)
        {
            StartCoroutine(EndLevelInternal(waitTime));
        }
    }

    /// <summary>
    /// Checks if the player passed, played sounds.
    /// </summary>
    /// <returns>False if the level was skipped.</returns>
    private bool ProcessLevelEnding()
    {
        // Order: end a still active trial, read mini log stats, hide the hour glass and finish the
        // score bar. Then either process a skip, or evaluate passing, training, saved progress and
        // adaptation before raising the level events.
        ErrorLog.LogWithoutConsole("Level took " + (Time.realtimeSinceStartup - this.levelStartedTime) + " seconds.");
        if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
        {
            trialBehaviour.EndTrial();
        }

        // The result stats get the median answer time and the log itself only when a mini log
        // exists.
        if(minilogger != null)
        {
            float trialTime = minilogger.miniLog.GetLevelTrialTime();
            resultStats.medianAnswerTime = minilogger.miniLog.GetMedianAnswerTime();
            resultStats.log = minilogger.miniLog.GetMiniLog();

            ErrorLog.LogWithoutConsole("Minilog time " + trialTime);
        }

        if (hourGlass != null)
        {
            hourGlass.visible = false;
        }

        if (scoreBarObj != null)
        {
            scoreBar.LevelFinished();
        }

        PlayerHandler.CurrentPlayer.ChangeGraphoPointsCount(5000);

        // A skipped level bypasses the pass check. ProcessSkipping already calls StartReward, so
        // returning false tells EndLevel not to start the ending routine.
        if (levelWasSkipped)
        {
            ProcessSkipping();
            return false;
        }

        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Finished));

        if (!levelNeedsToFail)
        {
            CheckPassCriteria();
        }
        else
        {
            resultStats.levelPassed = false;
        }

        // A required training level turns a pass into a failure for this ending.
        bool needTrainingLevel = NeedTrainingLevel(resultStats.levelPassed);
        if (needTrainingLevel)
        {
            resultStats.levelPassed = false;
        }

        ErrorLog.LogWithoutConsole(string.Format("Passed: {0}, Correct answers: {1} Wrong answers: {2}", resultStats.levelPassed, correctTrialsInLevel, wrongTrialsInLevel));

        // Progress is saved only when at least one trial was counted.
        int playedTrials = correctTrialsInLevel + wrongTrialsInLevel;
        if (playedTrials > 0)
        {
            // Save progress here in case of a crash etc.
            PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, correctTrialsInLevel, wrongTrialsInLevel, ModuleTime.instance.currentModuleStartTimeUnix);
        }
        // AddTimes receives 1 as its second count only on a pass.
        if (resultStats.levelPassed)
        {
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
        }
        else
        {
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 0);
        }

        string fullLevelName = currentLevel.FullName;
        if (resultStats.levelPassed)
        {
            Debug.Log("Passed level " + fullLevelName);
        }
        else
        {
            Debug.Log("Did not pass level " + fullLevelName);
            // On a failure, HandleSkipping may still record a pass after too many tries.
            HandleSkipping();
        }

        // levelResult is overwritten only on a pass, so a failure keeps the earlier value: Failed
        // by default, or Cheated after SkipLevel with animations.
        if (resultStats.levelPassed)
        {
            levelResult = LevelResult.Passed;
        }
        // Adaptation is ended with the mini log when one exists, and otherwise with null.
        // ProcessSkipping and AbortLevel use the same pattern.
        if (minilogger != null && minilogger.miniLog != null)
        {
            adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
        }
        else
        {
            adaptation.EndAdaptation(null, levelResult);
        }

        // The level events fire after progress is saved and adaptation has ended. This path always
        // returns true.
        CallLevelEndedEvent();
        return true;
    }

    /// <summary>
    /// Immediate skip without animations. All coroutines and tweens stop, the level is reported as
    /// Cheated and recorded as passed, and the reward starts at once. A super skip also records 10
    /// correct and 0 wrong answers.
    /// </summary>
    private void ProcessSkipping()
    {
        //Don't animate, just stop everything
        StopAllCoroutines();
        trialBehaviour.StopAllCoroutines();
        itemBehaviour.StopAllCoroutines();

        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopAllTweens(false);
        }

        levelResult = LevelResult.Cheated;
        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Cheated));

        // Here the events fire before the pass is recorded, unlike on the normal ending path.
        CallLevelEndedEvent();

        resultStats.levelPassed = true;
        PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);

        if (superSkip)
        {
            PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, 10, 0, ModuleTime.instance.currentModuleStartTimeUnix);
        }

        if (minilogger != null && minilogger.miniLog != null)
        {
            adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
        }
        else
        {
            adaptation.EndAdaptation(null, levelResult);
        }

        // Coins are computed from the reward type, as CheckPassCriteria does on the normal path.
        resultStats.rewardCoins = CalculateCoinScore();

        StartReward();
    }

    /// <summary>
    /// Result listeners run before the plain ended listeners.
    /// </summary>
    private void CallLevelEndedEvent()
    {
        if (_levelResultEvent != null)
        {
            _levelResultEvent(levelResult, levelResultParams);
        }

        if (_levelEndedEvent != null)
        {
            _levelEndedEvent();
        }
    }

    /// <summary>
    /// Normal ending sequence: ending animation, player data processing and the optional level
    /// summary. It then waits in 0.2 second steps until SoundEngine is silent, stops sounds and
    /// tweens, and runs StartReward.
    /// </summary>
    private IEnumerator EndLevelInternal(float waitTime)
    {
        yield return StartCoroutine(PlayEndingAnimationRoutine());

        GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);

        yield return StartCoroutine(ShowLevelSummaryRoutine());

        SoundEngine.Instance.SetPaused(false);

        if (SoundEngine.Instance.IsPlaying())
        {
            WaitForSeconds waitFor = new WaitForSeconds(0.2f);
            while (SoundEngine.Instance.IsPlaying())
            {
                yield return waitFor;
            }
        }

        SoundEngine.Instance.StopAllSounds(false);

        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopAllTweens(false);
        }

        StartReward();
    }

    /// <summary>
    /// Skipped levels return at once. With a player avatar, the victory sequence plays and the
    /// routine waits 3 seconds; otherwise it waits one frame.
    /// </summary>
    protected virtual IEnumerator PlayEndingAnimationRoutine()
    {

        if (levelWasSkipped)
        {
            yield break;
        }

        if (playerAvatar != null)
        {
            PlayVictorySequence(playMusic: true, avatarAnimator: playerAvatar.GetComponentInChildren<Animator>());
            yield return new WaitForSeconds(3);
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Handle keyboard inputs that are not trial related.
    /// </summary>
    internal protected virtual void HandleKeyboardInput()
    {
        if (GInput.inputEnabled)
        {
            if (GInput.GetKeyDown(KeyCode.Space))
            {
                trialSoundEngine.StopAllSounds();
            }
        }

        if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
        {
            if (GInput.GetKeyDown(KeyCode.T))
            {
                DoLevelSkip(GInput.GetKey(KeyCode.LeftAlt));
            }

            if (GInput.GetKeyDown(KeyCode.I))
            {
                ToggleTrialInfo(!showTrialInfo);
            }
        }
    }

    /// <summary>
    /// Use this to turn testrobot on or off. Testrobot shows buttons to show and click the correct result.
    /// </summary>
    /// <param name="testRobotActive">Whether it should be shown.</param>
    internal override void SetTestRobotActive(bool testRobotActive)
    {
        // Turning the robot on loads its prefab from Resources on first use and shows the
        // adaptation state. Turning it off only disables the instance. Audio routing is updated in
        // both cases.
        Debug.Log("Test Robot " + testRobotActive);
        if (testRobotActive)
        {
            if (testRobotInstance == null)
            {
                if (testRobotPrefab == null)
                {
                    testRobotPrefab = Resources.Load<TestRobot>("Prefabs/TestRobot");
                }
                testRobotInstance = Instantiate(testRobotPrefab);
            }
            DebugCommands.ShowDimensionAdaptationState(true);
        }

        if (testRobotInstance != null)
        {
            testRobotInstance.enabled = testRobotActive;
        }

        HandleAudioSpeed();
    }

    /// <summary>
    /// With the test robot active and a time scale above 1, trial sounds go through the robot
    /// mixer, whose pitch parameter is set to the time scale. With the robot off and a scale above
    /// 1, they return to the normal trial mixer. A scale of 1 or less leaves routing unchanged.
    /// </summary>
    protected void HandleAudioSpeed()
    {
        if (Ekapeli.EkapeliInstance.testRobotActive)
        {
            if (Ekapeli.EkapeliInstance.robotTimeScale > 1)
            {
                // Use pitch preserve
                trialSoundEngine.SetAudioMixerGroup("RobotMixer", "Master");
                trialSoundEngine.defaultAudioMixerGroup.audioMixer.SetFloat("robotPitch", Ekapeli.EkapeliInstance.robotTimeScale);
            }
        }
        else
        {
            if (Ekapeli.EkapeliInstance.robotTimeScale > 1)
            {
                trialSoundEngine.SetAudioMixerGroup("TrialAudioMixer", "Master");
            }
        }
    }

    /// <summary>
    /// Skips the level prematurely if played with sufficiently high points, otherwise doesn't do anything.
    /// The player gets credit of big number of correct answers.
    /// </summary>
    /// <param name="super">If true will skip the level even if the predicted trial count was high.</param>
    public void DoLevelSkip(bool super = false)
    {
        // A level can be skipped once. A super skip calls SkipLevel(false), so animations are
        // skipped and ProcessSkipping records extra correct answers. A normal skip plays the
        // ending animations and goes through the usual pass check, with levelResult preset to
        // Cheated.
        Debug.Log("Skip level");

        if (!levelWasSkipped)
        {
            superSkip = super;

            // Unpauses both the game and the sound engine before the ending sequence starts.
            Game.SetPaused(false, PauseCause.game);
            SoundEngine.Instance.SetPaused(false);
            SkipLevel(!super);
        }
    }

    public override void ProcessModuleCheat()
    {
        DoLevelSkip(false);
    }

    /// <summary>
    /// Shows or hides the trial info panel and the wisp. The panel is found by name or instantiated
    /// once, then just reactivated. The wisp is created only when wispPrefab is set.
    /// </summary>
    internal void ToggleTrialInfo(bool visible)
    {
        showTrialInfo = visible;

        if (showTrialInfo)
        {
            if (trialInfo == null)
            {
                trialInfo = GameObject.Find("TrialInfo");
                if (trialInfo == null)
                {
                    trialInfo = Instantiate(Resources.Load("GUI/TrialInfo")) as GameObject;
                }
            }
            else
            {
                trialInfo.SetActive(true);
            }

            UpdateTrialInfo();

            if (trialInfoWisp == null)
            {
                if (wispPrefab != null)
                {
                    trialInfoWisp = Instantiate(wispPrefab);
                }
            }
            else
            {
                trialInfoWisp.SetActive(true);
            }
        }
        else
        {
            if (trialInfoWisp != null)
            {
                trialInfoWisp.SetActive(false);
            }
            if (trialInfo != null)
            {
                trialInfo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The text is cleared between trials and filled from GetTrialInfoString during a trial. A
    /// panel without a TextMeshProUGUI is left unchanged.
    /// </summary>
    internal void UpdateTrialInfo()
    {
        if (trialInfo != null)
        {
            TextMeshProUGUI trialInfoText = trialInfo.GetComponentInChildren<TextMeshProUGUI>();
            if (trialInfoText == null)
            {
                return;
            }
            if (activeTrial == null)
            {
                trialInfoText.text = string.Empty;
            }
            else
            {
                trialInfoText.text = GetTrialInfoString();
            }
        }
    }

    /// <summary>
    /// One line per target's RichText, with '-' for a null entry.
    /// </summary>
    protected virtual string GetTrialInfoString()
    {
        List<TrialItem> targetList = activeTrial.GetTargets();
        StringBuilder targetStrings = new StringBuilder();

        for (int j = 0; j < targetList.Count; j++)
        {
            if (j > 0)
            {
                targetStrings.Append("\n");
            }

            TrialItem target = targetList[j];
            targetStrings.Append(target != null ? target.RichText : ("-"));
        }

        return targetStrings.ToString();
    }

    /// <summary>
    /// Abort current level and go back to the level selection.
    /// Level won't report status via onLevelEndedEvent
    /// </summary>
    internal void AbortLevel(bool startLevelSelector = true)
    {
        // A second abort only logs. While the level is Ending, the level selector may still be
        // started on request, but nothing else is torn down.
        Debug.Log("Aborting level");

        if (levelState == LevelState.Aborted)
        {
            Debug.Log("Level already aborted!");
            return;
        }

        if (levelState == LevelState.Ending)
        {//Ending already, just change to level selector if needed
            if (startLevelSelector)
            {
                Debug.Log("Level already ending on abort, starting level selector");
                BaseLevelSelector.StartLevelSelector();
            }
            else
            {
                Debug.Log("Level already ending, ignoring abort");
            }            
            return;
        }

        // Full abort: sounds, tweens and coroutines stop before the state becomes Aborted and the
        // component is disabled. Then the behaviours stop, input and the test robot are disabled,
        // the score bar is removed, the game unpauses, LevelResult.Quit goes to the level events
        // and adaptation, and GameHandler cancels the level.
        trialSoundEngine.StopAllSounds(false);
        SoundEngine.Instance.StopAllSounds(false);

        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopAllTweens(false);
        }

        StopAllCoroutines();

        // From here on, any further levelState change throws.
        levelState = LevelState.Aborted;
        enabled = false;

        if (trialBehaviour != null)
        {
            trialBehaviour.AbortLevel();
        }
        if (itemBehaviour != null)
        {
            itemBehaviour.StopAllCoroutines();
        }

        GInput.inputEnabled = false;

        Ekapeli.EkapeliInstance.SetTestRobotActive(false);

        BaseLevelSelector.LevelCanceled();

        if (scoreBarObj != null)
        {
            DestroyScoreBar();
        }

        Game.SetPaused(false, PauseCause.game);

        levelResult = LevelResult.Quit;
        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Aborted));

        CallLevelEndedEvent();

        if (minilogger != null && minilogger.miniLog != null)
        {
            adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
        }
        else
        {
            adaptation.EndAdaptation(null, levelResult);
        }

        activeTrial = null;

        GameHandler.Instance.CancelLevel();

        GameModule.DisableGUIButtons();

        if (startLevelSelector)
        {
            Debug.Log("Level aborted, starting level selector");
            BaseLevelSelector.StartLevelSelector();
        }
        else
        {
            Debug.Log("Level aborted, waiting for module change");
        }
    }

    /// <summary>
    /// Skip level as a debug procedure
    /// </summary>
    /// <param name="playAnimations">If true, level animations will also be played</param>
    internal protected virtual void SkipLevel(bool playAnimations)
    {
        // Only a skip without animations sets levelWasSkipped. An active trial is marked Skipped,
        // and levelResult is preset to Cheated before EndLevel.
        if (!playAnimations)
        {
            levelWasSkipped = true;
        }
        trialSoundEngine.StopAllSounds(false);
        SoundEngine.Instance.StopAllSounds(false);

        if (activeTrial != null)
        {
            trialResult = TrialResult.Skipped;
        }

        levelResult = LevelResult.Cheated;
        EndLevel(0.5f);
    }

    /// <summary>
    /// Removes in-game tagged objects after stopping sounds, then ends the level through the normal
    /// path.
    /// </summary>
    private void FailLevel()
    {
        trialSoundEngine.StopAllSounds(false);
        SoundEngine.Instance.StopAllSounds(false);

        RemoveObjectsWithTag(GameObjectType.INGAME);
        EndLevel(0.5f);
    }

   
    /// <summary>
    /// Applies only to levels not yet passed. Once the player has tried skipLevelAfterTries times
    /// and the level chooser allows it, a pass is recorded and the limit is logged. For example,
    /// with a limit of 3 this fires when GetTimesTried returns 3 or more, read after
    /// ProcessLevelEnding's AddTimes call for this ending.
    /// </summary>
    private void HandleSkipping()
    {
        bool alreadyPassed = PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel);

        if (alreadyPassed)
        {
            return;
        }

        int tries = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
        int skipLimit = adaptation.levelSettings.passSettings.skipLevelAfterTries;
        if (skipLimit > 0 && tries >= skipLimit && GameSettings.levelSelection.levelChooser.CanSkipLevelsAfterTries())
        {
            levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.SkipLimit, skipLimit));
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
            Debug.Log("Skipped level " + currentLevel.FullName + " after " + tries + " tries.");
        }
    }

    /// <summary>
    /// Empty hook for subclasses that support skipping a single trial.
    /// </summary>
    internal virtual void SkipTrial()
    {
    }

    /// <summary>
    /// Clears both references, so later null checks on scoreBarObj and scoreBar skip the destroyed
    /// bar.
    /// </summary>
    private void DestroyScoreBar()
    {
        Destroy(scoreBarObj);
        scoreBarObj = null;
        scoreBar = null;
    }

    

    /// <summary>
    /// Adaptation's scheduled training level takes priority. The string 'NULL' means no training;
    /// any other value is queued in the player's level queue and forces a failure. Without a
    /// schedule, training is needed only when training is enabled, the level has training levels
    /// and the player did not pass.
    /// </summary>
    private bool NeedTrainingLevel(bool passedLevel)
    {
        var scheduledLevel = adaptation.GetScheduleTrainingLevel();

        if(scheduledLevel != null)
        {
            // Check if adaptation wants to skip the training. If so, schedule value is always NULL
            if(scheduledLevel.Equals("NULL"))
            {
                return false;
            }

            // Add scheduled training level to the queue
            PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.levelQueue, scheduledLevel, false);
            if(Game.IsDebugBuild)
                Debug.Log("Queued training level " + scheduledLevel + ".");
            return true;
        }

        if (!trainingEnabled)
        {
            return false;
        }

        string trainingLevels = currentLevel.settings.trainingLevels;

        if (trainingLevels == null || trainingLevels.Length == 0)
        {
            return false;
        }

        bool needTraining = !passedLevel;

        return needTraining;
    }

    /// <summary>
    /// Final step of every ending except an abort. It moves to StartingReward, disables the
    /// component, updates progress settings and pays coins by reward type. It then queues speed
    /// feedback and the first-completion fireworks and credits, and asks GameHandler to finish the
    /// level with the chosen scene.
    /// </summary>
    protected virtual void StartReward()
    {
        if (levelState != LevelState.StartingReward)
        {
            levelState = LevelState.StartingReward;
        }
        else
        {
            Debug.Log("LevelState is already StartingReward");
        }

        enabled = false;

        // A positive per-level limit resets the remaining extra activity time.
        if (GameSettings.generalSettings.limitExtraActivitySecondsPerLevel > 0)
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.extraActivityTimeRemaining, GameSettings.generalSettings.limitExtraActivitySecondsPerLevel, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        // Finishing a level of the assessment stream stores the total tries over all levels as the
        // last assessment.
        if (GameSettings.levelSelection.assessmentStreamName != null && GameSettings.levelSelection.assessmentStreamName.Equals(currentLevel.StreamName))
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.lastAssessment, PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels(), DataChangeImportance.Normal);
        }

        Reward.RewardType rewardType = adaptation.RewardType;
        SceneName nextScene = SceneName.none;

        switch (rewardType)
        {
            // Coin reward types add resultStats.rewardCoins, already set during ending, to the
            // pending coins. The bonus is cleared once paid.
            case Reward.RewardType.Coins:
            case Reward.RewardType.CollectCoins:
            case Reward.RewardType.ConstantCoins:
                if (resultStats.rewardCoins > 0)
                {
                    PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, resultStats.rewardCoins);
                    BonusCoins = 0;
                }
                break;
            // Sticker book rewards open their own screen, filled with the pass state and counters,
            // and compute their coins here rather than reading resultStats.
            case Reward.RewardType.StickerBook:
                nextScene = SceneName.StickerBookRewardScreen;
                RewardScreen.coins = 0;
                RewardScreen.levelWasPassed = resultStats.levelPassed;
                RewardScreen.correctCount = correctTrialsInLevel;
                RewardScreen.wrongCount = wrongTrialsInLevel;
                int coinScore = CalculateCoinScore();

                if (coinScore > 0)
                {
                    RewardScreen.coins = coinScore;
                    PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, coinScore);
                    BonusCoins = 0;
                }

                break;
            case Reward.RewardType.Story:
                break;
            case Reward.RewardType.None:
            default:
                break;
        }
        
        // Speed feedback is queued only when the module settings ask for it and the screen reports
        // that it can show.
        if(currentLevel.settings.moduleSettings.showSpeedFeedback && SpeedFeedbackScreen.CanShow())
        {
            GameHandler.Instance.QueueModule(SceneName.SpeedFeedbackScreen);
        }


        // Fireworks and credits are queued once: only when every level is passed and the
        // gameFinished setting is still 0, and that setting is set to 1 here.
        if (GameSettings.rewardSettings.showFireworksReward && PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance) >= 1f && PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.gameFinished, 0) <= 0)
        {
            Debug.Log("Game finished for the first time!");

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1, DataChangeImportance.Normal);

            GameHandler.Instance.QueueModule(SceneName.FireworksReward);
            Credits.PreviousModuleType = BaseLevelSelector.DefaultLevelSelectorType;
            GameHandler.Instance.QueueModule(SceneName.Credits);
        }

        GameHandler.Instance.LevelFinished(nextScene);
    }

    /// <summary>
    /// None and Story pay nothing. CollectCoins returns the value already in the shared
    /// resultStats. ConstantCoins uses the reward parameter when it parses and the global constant
    /// otherwise. Every other type starts from coinsGiven, applies the coin bar bonus through
    /// CoinBonus when the score bar is a BaseCoinBar, and converts the result with
    /// ConvertRewardCoins.
    /// </summary>
    private int CalculateCoinScore()
    {
        switch (adaptation.RewardType)
        {
            case Reward.RewardType.None:
            case Reward.RewardType.Story:
                return 0;
            case Reward.RewardType.CollectCoins:
                return resultStats.rewardCoins;
            case Reward.RewardType.ConstantCoins:
                int reward;
                if (!string.IsNullOrEmpty(currentLevel.settings.rewardSettings.rewardParameter) && Int32.TryParse(currentLevel.settings.rewardSettings.rewardParameter, out reward))
                {
                    return reward;
                }
                else
                {
                    return GameSettings.rewardSettings.constantCoinsRewardAmount;
                }
            default:
                int score = coinsGiven;

                // A zero coin count stays zero, because only positive scores are converted and a
                // converted score is at least 1.
                if (score > 0)
                {
                    if (scoreBar is BaseCoinBar) {
                        BaseCoinBar bar = (BaseCoinBar)scoreBar;
                        score = CoinBonus.GetCoinScore(bar.CurrentValue + BonusCoins, bar.BonusLimit);
                    }
                    score = ConvertRewardCoins(score);
                }


                return score;
        }
    }

    /// <summary>
    /// Scales by the global multiplier, rounds halves away from zero and never returns less than 1.
    /// Examples: 5 coins at 0.5 give 2.5, rounded to 3; 1 coin at 0.3 gives 0.3, rounded to 0 and
    /// raised to 1.
    /// </summary>
    public static int ConvertRewardCoins(int originalReward) {
        return Math.Max(1, (int)Math.Round(originalReward * GameSettings.rewardSettings.rewardCoinMultiplier, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Does the current trial have trial objects.
    /// </summary>
    /// <returns>True if there are active trial objects.</returns>
    public bool HasIngameItems()
    {
        return trialItemFactory != null && GetActiveIngameObjectsCount() > 0;
    }

    /// <summary>
    /// Gets the number of items on the current trial.
    /// </summary>
    /// <returns>The number of objects that are active.</returns>
    public int GetActiveIngameObjectsCount()
    {
        // Inactive objects in the factory list are not counted.
        int count = trialItemFactory.activeTrialObjects.Count;

        int activeCount = 0;
        for (int i = 0; i < count; i++)
        {
            if (trialItemFactory.activeTrialObjects[i].gameObject.activeSelf)
            {
                activeCount++;
            }
        }

        return activeCount;
    }
    /// <summary>
    /// For testing only. Replay the stimuli without any restrictions.
    /// </summary>
    protected internal virtual void ReplayStimuliInternal()
    {
        PlayTrialInstruction();
    }

    /// <summary>
    /// Replays trial instructions.
    /// </summary>
    protected internal virtual void ReplayStimuli()
    {

        // Replays need an active trial and an empty trial sound queue. Example with
        // allowedSoundReplays of 2: the first click counts 1 and plays; the second counts 2, plays
        // and makes the button unclickable; later clicks return. With 0, every click returns.
        if (activeTrial != null && !trialSoundEngine.HasQueuedSounds())
        {
			//Take the active try into account !
			if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays) 
			{
				return;
			}

			//With right button -> Count the replays var
			replayedStimuliWithRightButtonCount ++;
			ReplayStimuliInternal ();

			if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays) {
				
                replayButton.SetClickable(false);
            }
        }
    }

    /// <summary>
    /// Always play the trial instruction, maybe with relay limitations.
    /// </summary>
    /// <param name="delay">The delay to start the instruction in seconds.</param>
    /// <param name="soundListener">A listener to respond to the end of the play back</param>
    public virtual void PlayTrialInstruction(float delay = 0f, SoundListener soundListener = null, bool automaticRepeat = false)
    {
        // When instructions repeat every trial, the level instructions precede the trial
        // instruction from the second trial, or from the first manual replay, onwards. The first
        // play of the first trial has only the trial instruction.
        if(adaptation.levelSettings.instructionSettings.repeatInstructionsEveryTrial)
        {
            if(trialNumber > 0 || replayedStimuliWithRightButtonCount > 0)
            {
                // The level instructions are played on every trial, so this feedback sound must be played after them
                PlayLevelInstructions(() => { PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat); });
            }
            else
            {
                // First round before the hint circles, don't play level instructions so they are not too loud
                PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat);
            }
        }
        else
            PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat);
    }
    
    private void PlayTrialInstructionsInternal(float delay = 0f, SoundListener soundListener = null, bool automaticRepeat = false)
    {
        // With full logs, the caller's listener is wrapped so the sound end is logged after
        // calling it. Without instructions, the listener is called with null right away, so
        // callers waiting on it still continue.
        if (activeTrial != null && activeTrial.HasInstructions())
        {
            SoundListener listener = null;
            if (GameSettings.logging.fullLogs)
            {
                if (automaticRepeat)
                {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart, new LogEventParameter("automaticRepeat", true));
                }
                else
                {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                }
                listener = new SoundListener((queuedSound) =>
                {
                    if (soundListener != null)
                    {
                        soundListener(queuedSound);
                    }
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                });
            }
            else
            {
                listener = soundListener;
            }

            // Clips are queued after the given delay, with timeBetweenItemSounds between them.
            List<AudioClip> clips = BaseSoundEngine.LoadClips(activeTrial.GetInstructions());
            int priority = 0;
            trialSoundEngine.QueueSounds(clips, playedListener: listener, waitSecondsBeforePlaying: delay, waitBetweenSounds: timeBetweenItemSounds, priority: priority);
        }
        else if (soundListener != null)
        {
            soundListener(null);
        }
    }

    /// <summary>
    /// Checks whether the player passed the level using the pass settings of the level.
    /// </summary>
    private void CheckPassCriteria()
    {
        // Fills in the result stats and the coin score, then sets levelPassed from the pass type.
        // Every branch except the default also records the pass type and its values in
        // levelResultParams. The percentage, count and mistake types also fail when any item
        // exceeds maxMistakesPerItem.
        resultStats.answersCorrect = correctTrialsInLevel;
        resultStats.answersWrong = wrongTrialsInLevel;

        // Example: 7 correct and 3 wrong give 100 * 7 / 10 = 70 percent.
        float correctPercentage = 100f * correctTrialsInLevel / (correctTrialsInLevel + wrongTrialsInLevel);

        resultStats.rewardCoins = CalculateCoinScore();

        int maxMistakesPerItem = currentLevel.settings.passSettings.maxMistakesPerItem;
        LevelPassType passType = adaptation.levelSettings.passSettings.levelPassType;

        switch (passType)
        {
            case LevelPassType.AdaptationDetermines:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = adaptation.IsLevelPassed();
                break;
            case LevelPassType.Always:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = true;
                break;
            case LevelPassType.NeverPass:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = false;
                break;
            case LevelPassType.AfterTries:
                int tries = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, tries));

                // Example: with a levelPassParameter of 3, the level passes when GetTimesTried
                // returns 2 or more. The value is read before ProcessLevelEnding calls AddTimes
                // for this ending.
                resultStats.levelPassed = tries >= adaptation.levelSettings.passSettings.levelPassParameter - 1;
                break;
            case LevelPassType.CorrectPercentage:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, correctPercentage));

                // Example: a parameter of 80 fails the 70 percent above, with the
                // failedCorrectPercentage reason.
                if (correctPercentage < adaptation.levelSettings.passSettings.levelPassParameter)
                {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedCorrectPercentage");
                }
                else
                {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxMistakesPerItem);
                }
                break;
            // Both count types compare the correct count here. CheckToEndLevel additionally ends a
            // CorrectAnswersCount level as soon as the count is reached.
            case LevelPassType.CorrectAnswersCount:
            case LevelPassType.CorrectAnswersCountAtEnd:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, correctTrialsInLevel));

                if (correctTrialsInLevel < adaptation.levelSettings.passSettings.levelPassParameter)
                {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedCorrectAnswers");
                }
                else
                {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxMistakesPerItem);
                }
                break;
            case LevelPassType.MaxMistakes:
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, wrongTrialsInLevel));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemLimit, maxMistakesPerItem));

                // Only strictly more wrong trials than the parameter fail. With a parameter of 2,
                // two wrong trials can still pass.
                if (wrongTrialsInLevel > adaptation.levelSettings.passSettings.levelPassParameter)
                {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedWrongAnswers");
                }
                else
                {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxMistakesPerItem);
                }
                break;
            default:
                resultStats.levelPassed = true;
                break;
        }
    }

    /// <summary>
    /// True when per-item mistakes matter for the pass check: a positive per-item limit with the
    /// MaxMistakes or CorrectPercentage pass type.
    /// </summary>
    private bool ShouldRecordMistakes()
    {
        return currentLevel.settings.passSettings.maxMistakesPerItem > 0
            && (currentLevel.settings.passSettings.levelPassType == LevelPassType.MaxMistakes || currentLevel.settings.passSettings.levelPassType == LevelPassType.CorrectPercentage);
    }

    /// <summary>
    /// Checks if any item got more mistakes than allowed.
    /// </summary>
    /// <returns>True if the limit was exceeded on some item.</returns>
    private bool CheckMaxMistakesPerItem(int maxErrorsPerItem)
    {
        // An item fails when its recorded mistakes exceed the limit, for example 3 mistakes with a
        // limit of 2. Each failing item adds a log value and a localized line to the fail reason.
        // A limit of 0 or less disables the check.
        bool tooManyMistakes = false;

        if (maxErrorsPerItem > 0)
        {
            StringBuilder failReason = new StringBuilder();

            foreach (string itemName in itemMistakes.Keys)
            {
                int errors = itemMistakes[itemName];
                if (errors > maxErrorsPerItem)
                {
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemValue, errors));
                    tooManyMistakes = true;

                    if (failReason.Length > 0)
                    {
                        failReason.Append("\n");
                    }
                    failReason.Append(string.Format(Language.Get("failedMistakesOnItem"), itemName));
                }
            }

            if (failReason.Length > 0)
            {
                resultStats.failReason = failReason.ToString();
            }
        }

        return tooManyMistakes;
    }

    /// <summary>
    /// Replays the trial instruction once if the player has not answered in the set time.
    /// </summary>
    protected internal virtual void HandleAutomatedRepeat()
    {
        // An automatic replay happens at most once per trial: only for an active trial with
        // instructions and a positive automatedReplayStimuliTime, after that many seconds of
        // scaled time. ResetTrialValues clears the flag and the timer for the next trial.
        if (replayedStimuli || activeTrial == null || levelEnded || trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active || adaptation.levelSettings.trialSettings.automatedReplayStimuliTime <= 0)
        {
            return;
        }

        if (activeTrial.HasInstructions())
        {
            autoRepeatTimer += Time.deltaTime;

            if (autoRepeatTimer > adaptation.levelSettings.trialSettings.automatedReplayStimuliTime)
            {
                PlayTrialInstruction(0f, null, true);
                replayedStimuli = true;
            }
        }
    }

    private void SkipInstructions()
    {
        trialSoundEngine.StopAllSounds(true);
    }

    /// <summary>
    /// Plays the level instructions if the player hasn't seen them yet and starts the trial after them.
    /// </summary>
    /// <param name="delay">The delay before the instructions in seconds.</param>
    protected internal virtual void PlayLevelInstructionsAndStartTrial(float delay = 0.2f)
    {
        // The level timeout is paused during the delay and the instructions, and resumes just
        // before the first trial is started with a 0.5 second delay.
        pauseTimeOutTimer = true;
        EventScheduler.Instance.ScheduleEvent(() =>
        {
            PlayLevelInstructions(() =>
            {
                if (playingLevelInstructions && GameSettings.logging.fullLogs)
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                }

                playingLevelInstructions = false;
                pauseTimeOutTimer = false;
                
                trialBehaviour.StartTrial(0.5f);
            });
        }, delay);
    }

    /// <summary>
    /// Plays the level instructions if the player hasn't seen them yet.
    /// </summary>
    /// <param name="listener">The method to call when the instructions end (or immediately if there are no instructions).</param>
    protected void PlayLevelInstructions(DefaultDelegate listener)
    {
        // The instructor type falls back from the level setting to the global UI setting, and to
        // SoundOnly when both are Default.
        InstructorType instructorType = currentLevel.settings.instructionSettings.instructorType;
        if (instructorType == InstructorType.Default)
        {
            instructorType = GameSettings.uiSettings.instructorType;
            if (instructorType == InstructorType.Default)
            {
                instructorType = InstructorType.SoundOnly;
            }
        }

        List<AudioClip> clips = null;

        string sound = adaptation.GetInstructionSound();
        string text = GetInstructionsText();

        // Starling instructions use the LevelInstructions menu, which calls the listener when
        // done. With neither clips nor text, the listener is called at once.
        if (instructorType == InstructorType.Starling)
        {
            if (sound != null && sound.Length > 0)
            {
                string[] splitted = sound.Split(' ');
                clips = BaseSoundEngine.LoadRandomClips(splitted);
            }

            if(clips == null || clips.Count <= 0)
            {
                if (string.IsNullOrEmpty(text))
                {
                    listener();
                    return;
                }
            }
            
            playingLevelInstructions = true;

            if (GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
            }

            GameObject levelInstructionsObj = MenuManager.Instance.SwitchMenu("LevelInstructions");
            LevelInstructions instructionMenu = levelInstructionsObj.GetComponent<LevelInstructions>();
            instructionMenu.ShowInstructions(text, clips);
            instructionMenu.finishedListener = listener;
            
            return;
        }

        // Other instructor types can play sound and text together. Sounds go to the trial sound
        // engine with the audio indicator shown, text goes to an instructions bubble, and the
        // listener is called immediately only when neither exists.
        InstructionsBubble bubble = null;

        bool callListenerNow = true;

        if (sound != null && sound.Length > 0)
        {
            try
            {
                string[] splitted = sound.Split(' ');

                clips = BaseSoundEngine.LoadRandomClips(splitted);

                if (clips != null && clips.Count > 0)
                {
                    playingLevelInstructions = true;

                    if (GameSettings.logging.fullLogs)
                    {
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                    }

                    if (audioIndicatorObject != null)
                    {
                        audioIndicatorObject.SetActive(true);
                    }

                    // The lambda captures the bubble variable, so it sees a bubble assigned
                    // further below. With text, the sound end only shows the bubble's button and
                    // the bubble calls the listener. Without text, the sound end calls the
                    // listener itself.
                    SoundListener callback = (s) =>
                    {
                        if(bubble != null)
                        {
                            bubble.ShowButton = true;
                        }
                        else
                        {
                            listener();
                        }

                        if (audioIndicatorObject != null)
                        {
                            audioIndicatorObject.SetActive(false);
                        }
                    };

                    int priority = 0;
                    
                    trialSoundEngine.QueueSounds(clips, playedListener: callback, waitSecondsBeforePlaying: 0f, waitBetweenSounds: 0.2f, priority: priority);
                    callListenerNow = false;
                }
            }
            catch (Exception e)
            {
                // A failure while loading or queuing instruction sounds is logged, and the method
                // continues with the text, or calls the listener if there is no text.
                Debug.LogError("Could not play instruction " + sound + " in level " + currentLevel.FullName);
                Debug.LogException(e);
            }
        }

        if (text != null && text.Length > 0)
        {
            playingLevelInstructions = true;

            if (GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
            }

            if (levelInstructionsText == null)
            {
                if (levelInstructionsTextPrefab == null)
                {
                    levelInstructionsTextPrefab = Resources.Load<GameObject>("GUI/LevelInstructionsBubble");
                }
                levelInstructionsText = Instantiate(levelInstructionsTextPrefab);
            }

            levelInstructionsText.SetActive(true);
            bubble = levelInstructionsText.GetComponent<InstructionsBubble>();
            bubble.text = text;
            bubble.listener = listener;
            // The bubble button is shown immediately only when no clips play. Otherwise the sound
            // callback shows it.
            bubble.ShowButton = clips == null || clips.Count == 0;

            callListenerNow = false;
        }

        if (callListenerNow)
        {
            listener();
        }
    }

    /// <summary>
    /// Virtual so that subclasses can supply their own instruction text instead of adaptation's.
    /// </summary>
    protected internal virtual string GetInstructionsText()
    {
        return adaptation.GetInstructionsText();
    }

    /// <summary>
    /// Start trial when given queued sound finished playing.
    /// </summary>
    /// <remarks>
    /// This method has the same prototype as SoundListener, so it can be used as one.
    /// </remarks>

    public void StartTrialWhenPlayed(QueuedSound gameObject)
    {
        // Has the same signature as SoundListener, so it can be passed where a sound end callback
        // is expected. The played sound is ignored.
        trialBehaviour.StartTrial(0);
    }

    /// <summary>
    /// Reset trial items when given queued sound finished playing.
    /// </summary>
    /// <remarks>
    /// This method has the same prototype as SoundListener, so it can be used as one.
    /// </remarks>

    public void ResetTrialItemsWhenPlayed(QueuedSound gameObject)
    {
        ResetAllTrialItems();
    }

    /// <summary>
    /// Schedules a reset of every object in the factory list, active or not, after the same delay.
    /// </summary>
    internal void ResetAllTrialItems(float delay = 0f)
    {
        for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
        {
            ResetTrialItemAfterDelay(trialItemFactory.activeTrialObjects[i].gameObject, delay);
        }
    }

    /// <summary>
    /// Show trial items when given queued sound finished playing.
    /// </summary>
    /// <remarks>
    /// This method has the same prototype as SoundListener, so it can be used as one.
    /// </remarks>

    public void showItemsWhenPlayed(QueuedSound gameObject)
    {
        // Clears the trial animation flag and activates every factory object.
        trialBehaviour.trialAnimPlaying = false;

        for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
        {
            GameObject obj = trialItemFactory.activeTrialObjects[i].gameObject;
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Fades a trial item and resets it after fade is completed or a fixed amount of time.
    /// </summary>
    internal protected virtual void FadeAndResetTrialItem(GameObject gameObject, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0f)
    {
        FadeItem(gameObject, destroy, fadeTime, waitTime);
        
        //If destroyed, let it happen
        float resetAfter = waitTime + fadeTime + 0.2f;

        // The reset runs 0.2 seconds after the fade ends. With the default 0.6 second fade and no
        // wait, it runs after 0.8 seconds.
        ResetTrialItemAfterDelay(gameObject, resetAfter);
    }

    /// <summary>
    /// Fades single item
    /// </summary>
    /// <param name="time">time to fade fully</param>
    /// <param name="wait">time to wait before starting the fade</param>
    virtual public void FadeItem(GameObject gameObject, bool destroy, float time, float wait)
    {
        // Items become unclickable even without an ItemFadeOut. An ItemFadeOut that is already
        // enabled is not asked to fade again.
        GameObjectExtensions.SetClickable(gameObject, false);
        ItemFadeOut fadeOut = gameObject.GetComponent<ItemFadeOut>();
        if (fadeOut == null)
        {
            return;
        }

        if (!fadeOut.enabled)
        {
            fadeOut.Fade(time, destroy, wait);
        }
    }

    /// <summary>
    /// Replaces any existing score bar, and ScoreMeterType.NONE gives no bar. The bar is created
    /// under the right layout with the trials left from trialCountBehaviour, and scoreBarObj is the
    /// parent object of the bar component.
    /// </summary>
    internal protected virtual void CreateIngameGUI()
    {
        if (scoreBarObj != null)
        {
            DestroyScoreBar();
        }

        if (!scoreMeterType.Equals(ScoreMeterType.NONE))
        {
            scoreBarIgnoresPracticeTrials = GetModuleParam(BaseModuleParams.ScoreBarIgnoresPracticeTrials, scoreBarIgnoresPracticeTrials);

            int trialsLeftIncludingPractice = trialCountBehaviour.GetTrialsLeft(false);

            ScoreBarSystem bar = BaseScoreBar.Create(scoreMeterType, trialsLeftIncludingPractice, adaptation.ScoreMeterProgressType, rightLowerLayout);
            scoreBar = bar;
            scoreBarObj = ((MonoBehaviour)bar).transform.parent.gameObject;
        }
    }

    /// <summary>
    /// Counting rule shared with CorrectClicked, WrongClicked and UpdateTrialCounters: only
    /// non-practice trials, and only on the first try unless CountOnlyCorrectTrialsForLevelEnding
    /// is set.
    /// </summary>
    internal protected virtual void UpdateScoreBar()
    {
        if (!activeTrial.practiceTrial)
        {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
            {
                if (scoreBar != null)
                {
                    scoreBar.EndTrial(trialResult, activeTrial.IsMultipleChoice, trialBehaviour.feedback.correct, trialBehaviour.feedback.wrong, trialCountBehaviour.GetTrialsLeft(false));
                }
            }
        }
    }

    /// <summary>
    /// Fires when TimeOutTime exceeds a positive level timeout: it raises LevelTimeOutEvent, ends
    /// the hour glass and ends the level. It is called from PostTrialFinishedListener, so in this
    /// class a level times out only between trials.
    /// </summary>
    internal protected virtual bool CheckLevelTimeOut()
    {
        if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0 && TimeOutTime > adaptation.levelSettings.passSettings.levelTimeOut)
        {
            Debug.Log("Level timeout");
            if(_levelTimeOutEvent != null)
            {
                _levelTimeOutEvent();
            }
            LevelTimeOut();
            return true;
        }
        return false;
    }

    private void LevelTimeOut()
    {
        if (hourGlass != null)
        {
            hourGlass.EndTrial();
        }
        EndLevel(0.5f);
    }

    /// <summary>
    /// Handles one correct click. It counts the click, checks speed clicking on the first answer of
    /// multi-item trials (logging only), and pays a coin for Coins and StickerBook rewards on the
    /// first answer. It then gives full feedback, or, when correct feedback is off, only the click
    /// sound and an undetermined score bar state.
    /// </summary>
    internal protected void CorrectClicked(GameObject gameObject, int coinCount = 1, bool highlight = true, Vector3 highlightOffset = default(Vector3))
    {
        correctAnswerClickedTimesOnTrial++;

        // trialResultBefore is Undetermined only while no earlier answer in this trial has changed
        // trialResult.
        if (activeTrial.Items.Count > 1 && trialResultBefore == TrialResult.Undetermined) // Get some extra info, when theres more multiple choices...
        {
            float speedClickingProbability = DetermineSpeedClicking(true);
            if (speedClickingProbability > 1f)
            {
                Debug.LogWarning("Speedclicking");

                LogEventParameter probParam = new LogEventParameter("probability", speedClickingProbability);
                GameLogger.instance.LogLevelEvent(GameLogEventType.ClickThrough, probParam);
            }
        }

        if (adaptation.RewardType.Equals(Reward.RewardType.Coins) || adaptation.RewardType.Equals(Reward.RewardType.StickerBook))
        {
            if (trialResultBefore == TrialResult.Undetermined)
            {
                coinsGiven += coinCount;
            }
        }

        if (trialBehaviour.feedback.HasCorrectTrialFeedback)
        {
            // correctOnFirstSound plays unless the previous result was Wrong. When it is not set,
            // correctItemSound plays instead.
            if (trialResultBefore != TrialResult.Wrong && levelSounds.correctOnFirstSound != null)
            {
                SoundEngine.Instance.Play(levelSounds.correctOnFirstSound);
            }
            else if (levelSounds.correctItemSound != null)
            {
                SoundEngine.Instance.Play(levelSounds.correctItemSound);
            }

            if (highlight)
            {
                HighlightPoint(gameObject, true, false, highlightOffset);
            }

            if (scoreBar != null && !activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    try {
                        scoreBar.CorrectClick(trialResultBefore, trialResult, activeTrial.IsMultipleChoice);
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }

            if (coinCollector != null && trialResultBefore == TrialResult.Undetermined)
            {
                coinCollector.CorrectClick();
            }

            PlayerAvatar avatar = playerAvatar;
            if (avatar != null)
            {
                PlayerAvatarExpressions.Happiness += 0.6f;
            }
        }
        else
        {
            //Feedback not shown, but the player should have the satisfaction that they did something
            if (levelSounds.itemClickedSound != null)
            {
                SoundEngine.Instance.Play(levelSounds.itemClickedSound);
            }

            if (scoreBar != null && !activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    // Without feedback, multiple choice trials leave the score bar unchanged.
                    if (!activeTrial.IsMultipleChoice)
                    {
                        try
                        {
                            scoreBar.UndeterminedTrial();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one wrong click. It counts the click and records an item mistake. With wrong
    /// feedback, it checks speed clicking, highlights in red, plays the wrong sound, updates the
    /// score bar and lowers avatar happiness. Otherwise it only plays the click sound and marks the
    /// score bar undetermined.
    /// </summary>
    internal protected void WrongClicked(GameObject gameObject, bool highlight = true, Vector3 highlightOffset = default(Vector3))
    {
        wrongAnswerClickedTimesOnTrial++;
        RecordItemMistake();

        if (trialBehaviour.feedback.HasWrongTrialFeedback)
        {
            float speedClickingProbability = DetermineSpeedClicking(false);
            if (speedClickingProbability > 1f)
            {
                resultStats.speedClickedCount++;

                Debug.LogWarning("Speedclicking");

                // Above 1.2, two extra trials are granted while fewer than 15 have been given. The
                // check comes before the addition, so grants stop at 16, after eight grants of 2.
                if (speedClickingProbability > 1.2f && extraTrialsForSpeedClickersGiven < 15)
                {
                    trialCountBehaviour.GiveExtraTrial(2);
                    extraTrialsForSpeedClickersGiven += 2;
                }
                LogEventParameter probParam = new LogEventParameter("probability", speedClickingProbability);
                GameLogger.instance.LogLevelEvent(GameLogEventType.ClickThrough, probParam);
            }

            if (highlight)
            {
                HighlightPoint(gameObject, false, true, highlightOffset);
            }

            SoundEngine.Instance.Play(levelSounds.wrongItemSound);

            if (scoreBar != null && !activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    try
                    {
                        scoreBar.WrongClick(trialResultBefore, trialResult, activeTrial.IsMultipleChoice);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            // The coin collector registers a wrong click only when speed clicking was detected.
            if (coinCollector != null && speedClickingProbability > 1)
            {
                coinCollector.WrongClick();
            }

            PlayerAvatar avatar = playerAvatar;
            if (avatar != null)
            {
                PlayerAvatarExpressions.Happiness -= 1;
            }
        }
        else
        {
            //Feedback not shown, but the player should have the satisfaction that they did something
            if (levelSounds.itemClickedSound != null)
            {
                SoundEngine.Instance.Play(levelSounds.itemClickedSound);
            }

            if (scoreBar != null && !activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    try
                    {
                        scoreBar.UndeterminedTrial();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Value between zero and infinity. Should be below 1.
    /// </summary>
    private float DetermineSpeedClicking(bool trialCorrect)
    {
        // Returns the average of the newest seven or fewer scores divided by 0.55, so 1 means the
        // average reached 0.55. Each score sums three parts: fast wrong answers under 2 seconds,
        // more than 7 recent outside clicks, and a median answer time under 1.5 seconds after more
        // than 3 logged trials. Any exception gives 0.
        try
        {

        if (minilogger == null || minilogger.miniLog == null || minilogger.miniLog.GetMiniLog() == null)
        {
            return 0;
        }

        float probability = 0;
        float innerProb = 0;

        // Example: 6 correct and 2 wrong trials give clicksMade of 3 and 3 / 9 = 0.33, above both
        // thresholds below.
        int clicksMade = wrongTrialsInLevel + 1;
        float unConcentratedProbability = (float)clicksMade / (correctTrialsInLevel + clicksMade);

        float time = (float)trialTimeCounter.trialSelectableTime.TotalSeconds;

        if (unConcentratedProbability > 0.25f && !trialCorrect)
        {
            float sureThreshold = 2f;//seconds

            // A wrong answer given after 0.8 seconds adds 2 - 0.8 = 1.2.
            innerProb = Mathf.Max(0, (sureThreshold - time) * 1f);
            probability += innerProb;
        }

        int tooMuch = 7;

        if (clickedOutsideTrialCount.Count > tooMuch && unConcentratedProbability > 0.25f)
        {
            // Nine outside clicks add (9 - 7) * 0.05 = 0.1.
            innerProb = Mathf.Max(0, (clickedOutsideTrialCount.Count - tooMuch) * 0.05f);
            probability += innerProb;
        }

        if (minilogger.miniLog.GetMiniLog().trials.Count > 3 && time < 2.3f && unConcentratedProbability > 0.2f)
        {
            float ansT = minilogger.miniLog.GetMedianAnswerTime();
            float thresholdAnsT = 1.5f;

            // A median answer time of 1.0 second adds (1.5 - 1.0) * 0.5 = 0.25, so the example
            // scores 1.55.
            innerProb = Mathf.Max(0, (thresholdAnsT - ansT) * 0.5f);

            probability += innerProb;
        }
        
        speedClickingCollector.Add(probability);


        //convert list to float value
        float sum = 0;
        int count = 0;
        // Averages the newest seven scores at most. With only the example score, 1.55 / 0.55 gives
        // about 2.8, above both the 1 and 1.2 thresholds used in WrongClicked.
        for (int i = speedClickingCollector.Count - 1; i >= Mathf.Max(0, speedClickingCollector.Count - 7); i--)
        {
            sum += speedClickingCollector[i];
            count++;
        }


        float result = sum / count;
        float resultThreshold = 0.55f;
        
            return result / resultThreshold;
        }
        catch(Exception e)
        {
            Debug.LogWarning("Exception in speed clicking detection!");
            Debug.LogException(e);
            return 0;
        }
    }
    
    private GameObject rightLowerLayout;

    /// <summary>
    /// Coins earned through CorrectClicked, used by the default branch of CalculateCoinScore.
    /// </summary>
    protected internal int coinsGiven = 0;
    /// <summary>
    /// Per-trial click counters, cleared by ResetTrialValues. The correct count is passed to
    /// adaptation in TrialEndingListener.
    /// </summary>
    protected internal int correctAnswerClickedTimesOnTrial = 0;
    protected internal int wrongAnswerClickedTimesOnTrial = 0;

    /// <summary>
    /// Scaled seconds the current trial has been active, used by HandleAutomatedRepeat.
    /// </summary>
    protected float autoRepeatTimer = 0f;

    public GameObject replayButton;

    private PlayerAvatar currentPlayerAvatar;
    private bool lookedForPlayer;

    /// <summary>
    /// Looks up the object tagged Player once and caches the result, including null, so an avatar
    /// spawned later is not found.
    /// </summary>
    protected PlayerAvatar playerAvatar
    {
        get
        {
            if(!lookedForPlayer)
            {
                GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
                if(playerObject != null)
                {
                    currentPlayerAvatar = playerObject.GetComponent<PlayerAvatar>();
                    if(currentPlayerAvatar == null)
                    {
                        Debug.LogError("Found avatar with Player tag, but it didn't have the PlayerAvatar component. Only the player avatar should be tagged Player.");
                    }
                }
                lookedForPlayer = true;
            }
            return currentPlayerAvatar;
        }
    }

    private BaseAvatarExpressions playerAvatarExpressions;
    /// <summary>
    /// Created on first use; an avatar without BaseAvatarExpressions gets an AvatarExpressions
    /// component added. It needs playerAvatar to be non-null, which its callers check.
    /// </summary>
    protected BaseAvatarExpressions PlayerAvatarExpressions
    {
        get
        {
            if(playerAvatarExpressions == null)
            {
                playerAvatarExpressions = playerAvatar.GetComponent<BaseAvatarExpressions>();
                if (playerAvatarExpressions == null)
                {
                    playerAvatarExpressions = playerAvatar.gameObject.AddComponent<AvatarExpressions>();
                }
            }
            return playerAvatarExpressions;
        }
    }

    /// <summary>
    /// A positive particleRadiusOverride on the parent trial object sets the radius. The emission
    /// point is shifted by the offset and by -0.2 on z.
    /// </summary>
    protected internal virtual void CreateHighlightParticles(GameObject gameObject, Vector3 positionOffset)
    {
        float r = 0;

        BaseTrialObject trialObject = gameObject.GetComponentInParent<BaseTrialObject>();
        if (trialObject != null)
        {
            r = trialObject.particleRadiusOverride;
        }
        if (r <= 0)
        {
            // Without an override, the radius is 51 % of the item's width, including its
            // children.
            r = gameObject.GetBounds(recursive: true).size.x * 0.51f;
        }

        CreateItemHighlightParticles(gameObject.transform.position + positionOffset + new Vector3(0, 0, -0.2f), r);
    }

    /// <summary>
    /// Emits item highlight particles at a position.
    /// </summary>
    /// <param name="position">The position of the particles.</param>
    /// <param name="r">The radius of the particle emission.</param>
    private void CreateItemHighlightParticles(Vector3 position, float r = 0f)
    {
        // The particles object is reactivated and enabled before each emission.
        itemParticles.gameObject.SetActive(true);
        itemParticles.enabled = true;

        itemParticles.EmitParticles(position, r);
    }

    public void HighlightPoint(GameObject gameObject, bool particleSpray, bool red)
    {
        HighlightPoint(gameObject, particleSpray, red, Vector3.zero);
    }

    /// <summary>
    /// Particles use the offset plus the pool's global offset, while the highlight itself gets only
    /// positionOffset. A null object still gets a highlight, with no target transform.
    /// </summary>
    public virtual void HighlightPoint(GameObject gameObject, bool particleSpray, bool red, Vector3 positionOffset)
    {
        if (particleSpray && gameObject != null)
        {
            CreateHighlightParticles(gameObject, positionOffset + (highlightPool != null ? highlightPool.globalOffset : Vector3.zero));
        }

        Highlight.HighlightType type;

        if (red)
        {
            type = Highlight.HighlightType.WRONG;
        }
        else
        {
            type = Highlight.HighlightType.CORRECT;
        }

        if (gameObject != null)
        {
            highlightPool.Highlight(gameObject.transform, positionOffset, type);
        }
        else
        {
            highlightPool.Highlight(null, positionOffset, type);
        }
    }

    /// <summary>
    /// Trials without instructions fall back to the sound of their first target item. Only the
    /// first target is considered, and a warning is logged when it has no sound or when no target
    /// exists.
    /// </summary>
    protected internal virtual void SetTrialInstruction()
    {
        if (activeTrial == null)
        {
            Debug.LogError("Trial is null for some reason!");
            return;
        }
        if (activeTrial.GetInstructionCount() == 0)
        {
            foreach (TrialItem item in activeTrial.Items)
            {
                if (item.isTarget)
                {
                    if (item.HasItemSound)
                    {
                        activeTrial.AddSoundInstruction(item.ItemSounds);
                    }
                    else
                    {
                        Debug.LogWarning("No sound for trial target " + item.name);
                    }
                    return;
                }
            }
            Debug.LogWarning("No sound for trial");
        }
    }

    /// <summary>
    /// Reads a typed module parameter from the current level's module settings, passing
    /// defaultValue along. The keys used in this class are BaseModuleParams values.
    /// </summary>
    protected internal T GetModuleParam<T>(Enum key, T defaultValue)
    {
        return currentLevel.settings.moduleSettings.GetModuleParam(key, defaultValue);
    }

    /// <summary>
    /// Delayed playback uses MonoBehaviour.Invoke with the method name as a string, so
    /// PlayChooseCorrectInstructionInternal must keep that exact name.
    /// </summary>
    internal void PlayChooseCorrectInstruction(float delay = 0f)
    {
        if (delay > 0)
        {
            Invoke("PlayChooseCorrectInstructionInternal", delay);
        }
        else
        {
            PlayChooseCorrectInstructionInternal();
        }
    }

    void PlayChooseCorrectInstructionInternal()
    {
        trialSoundEngine.QueueSound(SoundInstructor.CreateInstructionClip(InstructionSound.choosecorrect), null, null, 0f, 2, 128);
    }

    /// <summary>
    /// Default delay before the trial items are hidden and reset.
    /// </summary>
    protected const float DelayBeforeTrialItemReset = 0.66F;

    /// <summary>
    /// Hide all trialitems after a delay
    /// </summary>
    /// <param name="delay">Hide delay</param>
    internal virtual IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = DelayBeforeTrialItemReset)
    {
        // The removal delay is doubled when the trial was not CorrectOnFirst and wrong feedback is
        // on; the default 0.66 becomes 1.32. Targets stay for that time when showCorrect is set,
        // other active items fade at once, and postview items are left alone. The routine then
        // waits removeTime.
        float removeTime = delay;
        if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
        {
            removeTime *= 2;
        }

        if (trialItemFactory != null)
        {
            // Iterates the factory list backwards, skipping inactive objects.
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--) 
			{
				BaseTrialObject trialObject = trialItemFactory.activeTrialObjects[i];
				GameObject gameObject = trialObject.gameObject;

                if (!gameObject.activeSelf)
                {
                    continue;
                }

                if (trialObject.Item != null && trialObject.Item.itemType == ItemType.POSTVIEW)
                {
                    continue;
                }

                if (showCorrect && trialObject.Item != null && trialObject.Item.isTarget)
                {
                    // With the doubled default timing, a target fades after 1.32 s and is reset at
                    // 1.32 + 0.6 + 0.2 = 2.12 s.
                    FadeAndResetTrialItem(gameObject, false, 0.6f, removeTime);
                }
				else 
				{
					FadeAndResetTrialItem(gameObject, false, 0.6f, 0f);
				}
            }
        }

        yield return new WaitForSeconds(removeTime);
    }

    /// <summary>
    /// Resets are delegated to DelayedTrialItemResetter together with the item factory.
    /// </summary>
    internal virtual void ResetTrialItemAfterDelay(GameObject o, float delay = 0)
    {
        DelayedTrialItemResetter.AddDelayedResetToTarget(o, trialItemFactory, delay);
    }

    /// <summary>
    /// Called per trial. Writing _trialResult directly avoids the setter copying the old result
    /// into trialResultBefore, so both start as Undetermined.
    /// </summary>
    internal void ResetTrialValues()
    {
        replayedStimuli = false;
        replayedStimuliWithRightButtonCount = 0;
        correctAnswerClickedTimesOnTrial = 0;
        wrongAnswerClickedTimesOnTrial = 0;
        autoRepeatTimer = 0;
        trialResultBefore = TrialResult.Undetermined;
        _trialResult = TrialResult.Undetermined;
    }

    /// <summary>
    /// Handles level end and pause gui.
    /// </summary>
    /// <see cref="GameModule.ExitModule"/>
    public override bool ExitModule()
    {
        // Always reports the exit as handled. Aborted or Ending levels ignore it, and a level in
        // StartingReward is forced to the reward. During play, an open menu aborts to the level
        // selector; otherwise the game pauses and the pause menu opens.
        if (levelState == LevelState.Aborted || levelState == LevelState.Ending)
        {
            return true;
        }

        if (levelEnded)
        {
            Debug.Log("Force level end");
            ForceLevelEnd();
            return true;
        }

        if (MenuManager.Instance.InMenus()) 
        {
            AbortLevel(true);
        } 
        else 
        {
            Game.SetPaused(true, PauseCause.manual);
            MenuManager.Instance.SwitchMenu("Pause Menu");
        }
        return true;
    }

    /// <summary>
    /// Has player enough points to play.
    /// </summary>
    internal bool HasTimeLeft()
    {
        // Uses >=, so with a levelTimeOut of 60, no time is left once TimeOutTime reaches 60. A
        // timeout of 0 or less never runs out.
        if (levelEnded)
        {
            return false;
        }

        if (adaptation.levelSettings.passSettings.levelTimeOut > 0 && TimeOutTime >= adaptation.levelSettings.passSettings.levelTimeOut)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Record item mistake so that the level can be failed if one item has too many mistakes
    /// </summary>
    virtual protected void RecordItemMistake()
    {
        // Adds at most one mistake per trial, under the first target's logging name. It stops when
        // the previous result was already Wrong, for multiple choice trials with differing target
        // texts, and for practice trials on their first try or whose level counts only correct
        // trials.
        if (activeTrial == null)
        {
            Debug.LogError("activeTrial is null");
            return;
        }

        if (activeTrial.practiceTrial)
        {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
            {
                return;
            }
        }

        // Already recorded
        if (trialResultBefore == TrialResult.Wrong)
        {
            return;
        }

        if (activeTrial.IsMultipleChoice && !activeTrial.IdenticalTargetTexts)
        {
            return;
        }

        // Have to check firstTarget to get singular target level too. We care more about the items changing than targets.
        TrialItem targetItem = activeTrial.firstTarget;
        if (targetItem != null)
        {
            string itemName = activeTrial.firstTarget.loggingName;
            int prevErrors;
            // TryGetValue leaves 0 for a new item, so the first mistake stores 1.
            itemMistakes.TryGetValue(itemName, out prevErrors);

            prevErrors++;

            itemMistakes[itemName] = prevErrors;
        }
        else
        {
            Debug.LogWarning("No target in trial, can't record mistake!");
        }
    }

    /// <summary>
    /// Mistakes per item logging name for the whole level, read by CheckMaxMistakesPerItem.
    /// </summary>
    internal protected Dictionary<string, int> itemMistakes = new Dictionary<string, int>();

    /// <summary>
    /// Shows and enables the replay button at trial start when it is separate from the score bar
    /// and currently hidden, the trial has something to replay, and replays are allowed.
    /// </summary>
    private void TrialActiveListener()
    {
        if (replayButton != null && replayButton != scoreBarObj)
        {
            if (activeTrial == null)
            {
                Debug.LogWarning("Active trial was null on TrialActiveListener");
                return;
            }
            if (!replayButton.activeSelf)
            {
                if (activeTrial.GetInstructionCount() > 0 || (adaptation.levelSettings.instructionSettings.repeatInstructionsEveryTrial && !string.IsNullOrEmpty(adaptation.GetInstructionSound())))
                {
                    if (adaptation.levelSettings.trialSettings.allowedSoundReplays > 0)
                    {
                        replayButton.SetActive(true);
                        replayButton.SetClickable(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs as each trial ends. Adaptation gets the result and the correct click count, the level
    /// timeout may be pulled back, and the score bar and trial info are updated.
    /// </summary>
    private void TrialEndingListener()
    {
        adaptation.TrialFinished(trialResult, correctAnswerClickedTimesOnTrial);

        // Extend lifetime of level if player is slower than was expected
        if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0 && !adaptation.levelSettings.passSettings.strictLevelTimeOut
            && !activeTrial.practiceTrial && currentLevel.analysisSettings.levelIntention == LevelIntention.LEVEL)
        {
            // Example: with an expected average of 4 s, a previous TimeOutTime of 40 s and a trial
            // with 15 s of selectable time, 15 > 12, so TimeOutTime becomes 44 instead of counting
            // the whole trial.
            float expected = trialCountBehaviour.GetExpectedAverageTrialSelectableTime();
            
            // Give some kind of average for this trial if huge pauses happened
            if (trialTimeCounter.trialSelectableTime.TotalSeconds > expected * 3)
            {
                TimeOutTime = previousTimeOutTime + expected;
            }
        }
        // Stored after every trial, so the next slow trial is measured from here.
        previousTimeOutTime = TimeOutTime;

        UpdateScoreBar();
        UpdateTrialInfo();
    }

    /// <summary>
    /// Adds the trial's total and selectable times, in rounded milliseconds, to the player's
    /// analysis data.
    /// </summary>
    private void TrialFinishedListener()
    {
        AnalysisData data = PlayerHandler.CurrentPlayer.analysisData;

        data.IncreaseTrialTime(Mathf.RoundToInt((float)trialTimeCounter.trialTime.TotalMilliseconds));
        data.IncreaseTrialSelectableTime(Mathf.RoundToInt((float)trialTimeCounter.trialSelectableTime.TotalMilliseconds));
    }

    /// <summary>
    /// Last step of each trial: clears activeTrial so Update and other checks see no trial,
    /// increments trialNumber and checks the level timeout.
    /// </summary>
    private void PostTrialFinishedListener()
    {
        activeTrial = null;
        trialNumber++;

        CheckLevelTimeOut();
    }

    /// <summary>
    /// TimeOutTime at the end of the previous trial, used by TrialEndingListener.
    /// </summary>
    private float previousTimeOutTime = 0;

    /// <summary>
    /// Only an answer given while the result is still Undetermined becomes CorrectOnFirst. A later
    /// correct answer keeps the result and copies it into trialResultBefore. A wrong answer sets
    /// Wrong, and the setter stores the old value in trialResultBefore.
    /// </summary>
    internal void UpdateTrialResult(bool answerWasCorrect)
    {
        if (answerWasCorrect)
        {
            // Only mark first tries as correct on first
            if (trialResult == TrialResult.Undetermined)
            {
                trialResult = TrialResult.CorrectOnFirst;
            }
            else
            {
                trialResultBefore = trialResult;
            }
        }
        else
        {
            trialResult = TrialResult.Wrong;
        }
    }

    /// <summary>
    /// Uses the shared counting rule. Any result other than CorrectOnFirst, including Canceled and
    /// Skipped, counts as wrong.
    /// </summary>
    internal void UpdateTrialCounters()
    {
        if (!activeTrial.practiceTrial)
        {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
            {
                // Count corrects and wrongs

                if (trialResult == TrialResult.CorrectOnFirst)
                {
                    correctTrialsInLevel++;
                }
                else
                {
                    wrongTrialsInLevel++;
                }
            }
        }
    }

    /// <summary>
    /// Plays the optional music, resets and sets the avatar's animation trigger, and runs the score
    /// bar's own victory sequence.
    /// </summary>
    public virtual void PlayVictorySequence(bool playMusic, Animator avatarAnimator = null, string animationTriggerName = "Dance", bool showLevelSummary = true)
    {
        if(playMusic && levelSounds.victoryMusic != null)
        {
            SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f);
        }

        if (avatarAnimator != null && !string.IsNullOrEmpty(animationTriggerName))
        {
            avatarAnimator.ResetTrigger(animationTriggerName);
            avatarAnimator.SetTrigger(animationTriggerName);
        }

        if(scoreBar != null)
        {
            scoreBar.PlayVictorySequence();
        }
    }

    /// <summary>
    /// Skipped when summaries are off or the level is a demo. Otherwise it waits each frame for the
    /// background load to finish or fail, and shows the summary only if it loaded.
    /// </summary>
    private IEnumerator ShowLevelSummaryRoutine()
    {
        if(!showLevelSummary || GameSettings.rewardSettings.levelSummary == Reward.LevelSummaryType.None || currentLevel.analysisSettings.levelIntention == LevelIntention.DEMO)
        {
            yield break;
        }

        // Wait for the level summary load
        while(!IsLevelSummaryReady())
        {
            yield return null;
        }

        if(levelSummary == null)
        {
            yield break;
        }

        levelSummaryObj.SetActive(true);
        yield return levelSummary.ShowRewardRoutine(currentLevel, resultStats);
    }

    private bool IsLevelSummaryReady()
    {
        return levelSummary != null || levelSummaryError;
    }

    /// <summary>
    /// Chooses the prefab by summary type, loads it asynchronously, instantiates it inactive and
    /// preloads its shaders. Every failure sets levelSummaryError, so ShowLevelSummaryRoutine stops
    /// waiting.
    /// </summary>
    private IEnumerator LoadLevelSummaryRoutine()
    {
        levelSummaryError = false;

        string prefabName = "LevelSummary";

        if(GameSettings.rewardSettings.levelSummary == Reward.LevelSummaryType.CorrectAndWrong)
        {
            prefabName = "LevelSummaryCorrectAndWrong";
        }

        levelSummaryAsyncLoad = Resources.LoadAsync<GameObject>(prefabName);

        if(levelSummaryAsyncLoad == null)
        {
            Debug.LogError("Failed to make async load request for level summary prefab!");
            levelSummaryError = true;
            yield break;
        }

        yield return levelSummaryAsyncLoad;

        if(!levelSummaryAsyncLoad.isDone || levelSummaryAsyncLoad.asset == null)
        {
            Debug.LogError("Failed to load level summary prefab!");
            levelSummaryError = true;
            yield break;
        }

        levelSummaryObj = Instantiate(levelSummaryAsyncLoad.asset as GameObject);

        if(levelSummaryObj == null)
        {
            Debug.LogError("Failed to instantiate level summary!");
            levelSummaryError = true;
            yield break;
        }

        levelSummary = levelSummaryObj.GetComponent<LevelSummaryBase>();

        if(levelSummary == null)
        {
            Debug.LogError("LevelSummary script not found in the summary prefab!");
            levelSummaryError = true;
            yield break;
        }

        levelSummaryObj.SetActive(false);
        levelSummary.PreloadShaders();
    }

    /// <summary>
    /// Two end conditions: no trials left, or, for CorrectAnswersCount levels, reaching the pass
    /// parameter. CorrectAnswersCountAtEnd levels end only when trials run out. The second check
    /// sees levelEnded after the first, so EndLevel runs once.
    /// </summary>
    public virtual void CheckToEndLevel()
    {
        if (!levelEnded && trialCountBehaviour.GetTrialsLeft(true) <= 0)
        {
            Debug.Log("Ran out of trials.");
            EndLevel(0.5f);
        }

        if (!levelEnded && adaptation.levelSettings.passSettings.levelPassType.Equals(LevelPassType.CorrectAnswersCount))
        {
            if(correctTrialsInLevel >= adaptation.levelSettings.passSettings.levelPassParameter)
            {
                EndLevel(0.5f);
            }
        }
    }

    /// <summary>
    /// Does nothing until the wisp exists.
    /// </summary>
    public void UpdateWisp()
    {
        Wisp wisp = WispInstance;
        if (wisp != null)
        {
            wisp.UpdateWispTarget();
        }
    }

    /// <summary>
    /// Add a level feedback item. 
    /// Should be called when the feedback has been checked, but before the reward screen.
    /// </summary>
    public void AddLevelFeedback(LevelFeedback feedback)
    {
        // Stored in the shared resultStats that the level summary receives.
        resultStats.feedback.Add(feedback);
    }

    /// <summary>
    /// Check if level includes a particular feedback item.
    /// </summary>
    public bool HasFeedback(LevelFeedback.LevelFeedbackID type)
    {
        return resultStats.HasFeedback(type);
    }

    /// <summary>
    /// Final enum for reserved generic module parameters.
    /// </summary>
    public enum BaseModuleParams
    {
        /// <summary>
        /// Keys for GetModuleParam. Each Template attribute names the value type the key holds.
        /// </summary>
        [Template(typeof(TrialWrongFeedback))]
        TrialWrongFeedback,
        [Template(typeof(TrialCorrectFeedback))]
        TrialCorrectFeedback,
        [Template(typeof(TrialCorrectFeedback))][Obsolete("Don't use this, use TrialCorrectFeedback instead")]
        TrialCorrectFeedBack,
        [Template(typeof(bool))]
        RepeatSoundAfterWrong,
        [Template(typeof(float))]
        TrialTimeOut,
        [Template(typeof(float))]
        TrialSkipButtonTime,
        [Template(typeof(int))]
        WrongAnswerCountLimitDuringForceCorrect,
        [Template(typeof(string))]
        ItemClickedSound,
        [Template(typeof(string))]
        CorrectItemSound,
        [Template(typeof(string))]
        CorrectOnFirstItemSound,
        [Template(typeof(string))]
        WrongItemSound,
        [Template(typeof(string))]
        AudioIndicatorResourcePath,
        [Template(typeof(bool))]
        EnableAudioIndicatorInteraction,
        [Template(typeof(bool))]
        ScoreBarIgnoresPracticeTrials,
        [Template(typeof(string))]
        DimensionLimit,
        [Template(typeof(bool))]
        ShowLevelSummary
    }

    /// <summary>
    /// Level phases used by the levelState property. The normal order is None, Running, Ending,
    /// StartingReward; Aborted can follow any of them, and nothing can follow Aborted.
    /// </summary>
    private enum LevelState
    {
        None, Running, Ending, StartingReward, Aborted
    }
}
}
