/*
 * Shows the current player's session time as a clock. Awake hides it when session timing is off.
 * Start subscribes to the extras lock event of the session times and draws once, and each event
 * redraws through UpdateTimes. UpdateTimes fires one of three inspector events for the state,
 * shows the cycle count, sets the pie and hand from the latest session percentage, and fills the
 * session and total time texts. OnDestroy removes the subscription, and pointer enter and exit
 * toggle the tooltip.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Displays the remaining time in the sessions cycle and the current session time with a pie chart.
/// </summary>
public class SessionClock : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("SessionClock")] [SerializeField]
    private RectTransform clockHand;

    [SerializeField] private Image fillImage;
    [SerializeField] private GameObject tooltip;

    [SerializeField] private TextMeshProUGUI sessionTimeText;
    [SerializeField] private TextMeshProUGUI totalTimeText;
    [SerializeField] private TextMeshProUGUI timesReachedText;

    /// Images with inverted fill
    [SerializeField]
    private Image[] invertedFills;

    [Header("Events")] [SerializeField] private UnityEvent sessionFullEvent;
    [SerializeField] private UnityEvent sessionTimeReachedEvent;
    [SerializeField] private UnityEvent extrasLockedEvent;
    
    private float _percentage;
    public float Percentage
    {
        get { return _percentage; }
        // A Percentage from 0 to 1 turns the hand clockwise and fills the pie in step, while the
        // inverted images show the rest. For example, 0.25 gives -90 degrees, fill 0.25 and
        // inverted fill 0.75.
        private set
        {
            _percentage = value;
            clockHand.rotation = Quaternion.Euler(0f,0f,value*-360f);
            fillImage.fillAmount = value;
            foreach (var image in invertedFills)
            {
                image.fillAmount = 1-value;
            }
        }
    }
    
    void Awake()
    {
        //Disable if the session timer is not activated
        if (QuateVia.game.GameSettings.generalSettings.SessionLevelTimeSeconds <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    void Start()
    {
        PlayerHandler.CurrentPlayerSessionTimes.extrasLockEvent += SessionResetListener;
        UpdateTimes();
    }

    private void OnDestroy()
    {
        PlayerHandler.CurrentPlayerSessionTimes.extrasLockEvent -= SessionResetListener;
    }

    private void UpdateTimes()
    {
        var timesReached = PlayerHandler.CurrentPlayerSessionTimes.timesFinished;
        // Finished means dimension mode is off and every level has been passed; that case wins
        // over the extras checks.
        bool finishedGame = (!QuateVia.game.GameSettings.dimensionSettings.IsActive && PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(QuateVia.levels.GameLevels.Instance) >= 1f);
        //Task finished, pie chart stays full.
        if (finishedGame)
        {
            sessionFullEvent.Invoke();
        }
        //Another cycle reached
        else if (PlayerHandler.CurrentPlayerSessionTimes.extrasAvailable)
        {
            sessionFullEvent.Invoke();
            // The time-reached event fires only on the first completed cycle, not on later ones.
            if (timesReached == 1)
            {
                sessionTimeReachedEvent.Invoke();
            }
        }
        else
        {
            extrasLockedEvent.Invoke();
        }
        
        
        //Remaining sessions reached
        if (timesReached > 0)
        {
            timesReachedText.SetText("x{0}", timesReached);
            timesReachedText.gameObject.SetActive(true);
        }

        Percentage = PlayerHandler.CurrentPlayerSessionTimes.latestSessionPlayTimePercentage;

        float currentSessionProgress = PlayerHandler.CurrentPlayerSessionTimes.sessionLevelPlayTimeSeconds;
        sessionTimeText.text = GetTimeString(currentSessionProgress);
        // Total play time is stored in milliseconds and converted to seconds before formatting.
        float totalTimeSec = QuateVia.ValtaNix.TimeUnits.MSToSec(PlayerHandler.CurrentPlayer.analysisData.TotalLevelTimeMS);
        totalTimeText.text = GetTimeString(totalTimeSec);
    }

    private void SessionResetListener()
    {
        UpdateTimes();
    }

    private string GetTimeString(float sessionSeconds)
    {
        // Both parts are truncated to whole numbers, so seconds print without decimals. Hours
        // appear only past 60 minutes: 3725 s gives 62 minutes, so 1h 2m 5s, while 3600 s gives
        // 60m 0s.
        int minutes = (int) (sessionSeconds / 60);
        float seconds = (int) (sessionSeconds % 60);

        if (minutes > 60)
        {
            int hours = minutes / 60;
            minutes = minutes % 60;
            return $"{hours}h {minutes}m {seconds}s";
        }
        else
        {
            return $"{minutes}m {seconds}s";
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        tooltip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tooltip.SetActive(false);
    }
}
