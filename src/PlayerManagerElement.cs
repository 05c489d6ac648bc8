/*
 * Shows one entry in the player manager list as a Unity UI card, either for a single player or for
 * a player group. One of the two Init overloads fills the card's texts, icon, alert colouring and
 * progress bar from its data object. It also wires the card's Button, selection Toggle and stats
 * button to CardClicked and SelectionToggled. A click either asks the manager to expand the card
 * or flips the toggle, depending on the manager's current mode, and the toggle in turn moves the
 * manager between Selection and Normal modes. UpdateDynamicField shows an extra value that matches
 * the active sort field, and OpenPlayerSettingsMenu opens the settings menu for the card's player.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia;
using QuateVia.player.alerts;
using QuateVia.game;
using QuateVia.player;
using QuateVia.ui.menus;
using Localization;

public class PlayerManagerElement : MonoBehaviour
{
    public long playerID { get; protected set; }
    public Player playerRef { get; protected set; }
    public PlayerGroup groupRef { get; protected set; }
    /// <summary>
    /// The setter also writes nameText, so nameText has to be assigned before either Init sets the
    /// name.
    /// </summary>
    public string playerName { get
        {
            return _playerName;
        }
        protected set
        {
            _playerName = value;
            nameText.text = value;
        }
    }
    public long playTimeValue { get; protected set; }
    public long    levelTimeValue { get; protected set; }
    public DateTime    lastPlayedTimeValue { get; protected set; }
    public DateTime    createdTimeValue { get; protected set; }
    public string  createdTimeStr { get; protected set; }
    public string  lastPlayedTimeStr { get; protected set; }
    public float totalCorrectPercentage { get; protected set; }
    public string progressTextStr { get; protected set; }

    /// <summary>
    /// Setting this also shows or hides sharedIcon, but only when that icon is assigned.
    /// </summary>
    public bool isShared
    {
        get { return _isShared; }
        protected set
        {
            _isShared = value;
            if(sharedIcon != null)
            {
                sharedIcon.gameObject.SetActive(value);
            }
        }
    }

    public ElementType              elementType { get; private set; }
    /// <summary>
    /// The setter maps the level to a background colour on this object's Image and an alert icon
    /// tinted from alertIcons. HighAlert and MediumAlert show the icon in their own colour.
    /// NoAlert, LowAlert and any other value all use normalBGColor and hide the icon, so a LowAlert
    /// card looks the same as a NoAlert one.
    /// </summary>
    public PlayerAlertLevel         AlertLevel { get { return alertLevel; }
        set
        {
            alertLevel = value;
            Color bgColor;
            Color alertIconColor = Color.white;
            bool alertIconVisible = false;

            switch (alertLevel)
            {
                case PlayerAlertLevel.HighAlert:
                    bgColor = highAlertBGColor;
                    alertIconVisible = true;
                    alertIconColor = alertIcons.highAlert.color;
                    break;
                case PlayerAlertLevel.MediumAlert:
                    bgColor = mediumAlertBGColor;
                    alertIconVisible = true;
                    alertIconColor = alertIcons.mediumAlert.color;
                    break;
                case PlayerAlertLevel.NoAlert:
                case PlayerAlertLevel.LowAlert:
                default:
                    bgColor = normalBGColor;
                    alertIconVisible = false;
                    break;
            }

            // The Image is looked up on every set; if there is none, only the alert icon is
            // updated.
            Image img = GetComponent<Image>();
            if (img != null)
            {
                img.color = bgColor;
            }

            if (alertIcon != null)
            {
                alertIcon.gameObject.SetActive(alertIconVisible);
                alertIcon.color = alertIconColor;
            }
        }
    }
    /// <summary>
    /// This is backed by a plain field so that the player Init can pass alertLevelDetailed as an
    /// out argument, which a property cannot be.
    /// </summary>
    public int                      AlertLevelDetailed { get { return alertLevelDetailed; } private set { alertLevelDetailed = value; } }
    public int                      AlertCount { get; private set; }
    /// <summary>
    /// Looked up lazily on first access and cached after that.
    /// </summary>
    public CanvasGroup              CanvasGroup { get {
                if(canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                }
                return canvasGroup;
            } }

    public float ProgressValue {
        get { return progressBar.value; }
        set { progressBar.value = value; }
    }

    /// <summary>
    /// Uses activeSelf, so this reports the bar's own active flag even when a parent object is
    /// inactive.
    /// </summary>
    public bool ProgressBarVisible {
        get { return progressBar.gameObject.activeSelf; }
        set { progressBar.gameObject.SetActive(value); }
    }
    
    [Header("Alert level colors")]
    [SerializeField]
    private Color normalBGColor     = Color.black;
    [SerializeField]
    private Color mediumAlertBGColor = Color.black;
    [SerializeField]
    private Color highAlertBGColor   = Color.black;

    public RawImage icon;

    [SerializeField]
    protected Image sharedIcon;

    public TMP_Text nameText;
    public TMP_Text idText;
    public TMP_Text levelPlayTime;
    public TMP_Text lastPlayedTime;
    public TMP_Text contentLanguageText;
    public Toggle selectionToggle;
    [SerializeField]
    protected Slider progressBar;
    [SerializeField]
    protected TMP_Text progressText;
    [SerializeField]
    protected Button statsButton;
    [SerializeField]
    protected GameObject playerSettingsButton;

    [Header("Dynamic field")]
    public GameObject dynamicFieldArea;
    public TMP_Text dynamicFieldName;
    public TMP_Text dynamicFieldValue;

    [SerializeField]
    private Image alertIcon;
    [SerializeField]
    protected AlertIconsCollection alertIcons;

    protected PlayerManager manager;

    /// <summary>
    /// Gives a two-digit day and month and a four-digit year, separated by dots.
    /// </summary>
    private const string dateFormat = "dd.MM.yyyy";

    private string _playerName;
    private bool _isShared;
    private PlayerAlertLevel alertLevel;
    private int alertLevelDetailed;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Starts each card with the toggle off. The None sort field hides the dynamic field until a
    /// sort field is applied.
    /// </summary>
    protected virtual void Awake()
    {
        if (selectionToggle != null)
        {
            selectionToggle.isOn = false;
        }

        UpdateDynamicField(PlayerManagerSort.SortField.None, null);
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Set-up for a group card. playerID is left unset here, and SetID shows the group's ID
    /// instead. archivedGroup has to be non-null because its count is read, and it is used only to
    /// count how many of this group's members are archived.
    /// </summary>
    public void Init(PlayerGroup group, PlayerManager manager, PlayerGroup archivedGroup)
    {
        elementType = ElementType.GroupCard;
        this.manager = manager;
        groupRef = group;
        isShared = group.isShared;
        SetID(group.groupID);
        AlertLevel = PlayerAlertLevel.NoAlert;
        AlertLevelDetailed = 0;
        AlertCount = 0;
        this.playerName = group.groupName;

        int archivedPlayers = 0;
        // When the archive is empty, the member loop is skipped.
        if (archivedGroup.count > 0)
        {
            var iterablePlayers = group.iterablePlayers;
            foreach (var player in iterablePlayers)
            {
                if (archivedGroup.ContainsPlayerID(player.playerID))
                {
                    archivedPlayers++;
                }
            }
        }

        // Shows the members that are not archived, plus a smaller, faded localized note. For
        // example, a group of 10 with 3 archived shows a bold 7 followed by the note formatted
        // with 3.
        if (archivedPlayers > 0)
        {
            dynamicFieldValue.text = $"<b>{group.count - archivedPlayers}</b> <alpha=#66><size=75%>({string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), archivedPlayers)})";
        }
        else
        {
            dynamicFieldValue.SetText("<b>{0}</b>", group.count);
        }

        if (selectionToggle != null)
        {
            // Removing the listener before adding it keeps a reused card from calling
            // SelectionToggled twice when Init runs again.
            selectionToggle.onValueChanged.RemoveListener(SelectionToggled);
            selectionToggle.onValueChanged.AddListener(SelectionToggled);
        }

        Button button = GetComponent<Button>();
        // Clears earlier runtime click handlers so that repeated Init calls do not stack them.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            CardClicked();
        });

        // Group cards have no stats view, so the stats button is hidden.
        statsButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Set-up for a player card. Alert and progress data come from GameSettings.PlayerStatsProvider
    /// when one is set; everything else comes from the Player and its progressOverview.
    /// </summary>
    public void Init(Player player, PlayerManager manager)
    {
        elementType     = ElementType.PlayerCard;
        playerRef       = player;
        playerID        = player.playerID;
        isShared = player.isShared;

        this.manager = manager;
        createdTimeValue = player.createdTimeStamp;
        lastPlayedTimeValue = player.progressOverview.lastPlayedTimeStamp;
        totalCorrectPercentage = player.progressOverview.totalCorrectPercentage;

        if (GameSettings.PlayerStatsProvider != null)
        {
            // The out argument writes alertLevelDetailed directly, bypassing the private setter.
            AlertLevel = GameSettings.PlayerStatsProvider.GetPlayerAlertLevel(player, out alertLevelDetailed);
            AlertCount = GameSettings.PlayerStatsProvider.GetPlayerAlertsCount(player);

            // When the provider does not support main progress, the bar is hidden and
            // ProgressValue and progressTextStr are not touched here.
            ProgressBarVisible = GameSettings.PlayerStatsProvider.SupportsPlayerMainProgress();

            if (ProgressBarVisible)
            {
                ProgressValue = GameSettings.PlayerStatsProvider.GetPlayerMainProgress(player);
                progressTextStr = GameSettings.PlayerStatsProvider.GetPlayerMainProgressText(player);
            }
        }
        else
        {
            // Without a stats provider, every alert and progress value is reset to neutral and the
            // bar is hidden.
            AlertLevel = PlayerAlertLevel.NoAlert;
            AlertLevelDetailed = 0;
            AlertCount = 0;
            ProgressValue = 0;
            ProgressBarVisible = false;
            progressTextStr = null;
        }

        // The language label is shown only when progressOverview holds a non-empty value for this
        // key; otherwise it is cleared and hidden.
        string immigrantLanguage = player.progressOverview.GetString("immigrantContentLang", null);
        if (!String.IsNullOrEmpty(immigrantLanguage))
        {
            contentLanguageText.text = immigrantLanguage;
            contentLanguageText.gameObject.SetActive(true);
        }
        else
        {
            contentLanguageText.text = string.Empty;
            contentLanguageText.gameObject.SetActive(false);
        }

        // Called after playerID is assigned so that the visible ID text matches the player.
        SetID(playerID);
        this.playerName = player.playerName;
        createdTimeStr = GetDateString(createdTimeValue);
        lastPlayedTimeStr = GetDateString(lastPlayedTimeValue);
        playTimeValue = player.progressOverview.totalPlayTime;
        levelTimeValue = player.progressOverview.totalLevelTime;

        levelPlayTime.text = GetPlayTimeString(levelTimeValue);
        lastPlayedTime.text = lastPlayedTimeStr;

        // With a manager, the card gets its click handlers and a cached thumbnail. Without one, no
        // handlers are wired and the thumbnail is loaded directly from the player.
        if (this.manager != null)
        {
            if (selectionToggle != null)
            {
                selectionToggle.onValueChanged.RemoveListener(SelectionToggled);
                selectionToggle.onValueChanged.AddListener(SelectionToggled);
            }

            Button button = GetComponent<Button>();

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                CardClicked();
            });

            // The stats button passes forceExpand, so it expands the card even while the manager
            // is in Selection mode.
            statsButton.onClick.RemoveAllListeners();
            statsButton.onClick.AddListener(() =>
            {
                CardClicked(true);
            });

            icon.texture = manager.getCachedThumbnail(player);
        }
        else
        {
            icon.texture = player.LoadThumbnail();
        }

        // Hides the RawImage when no thumbnail is available instead of drawing an empty texture.
        if (icon.texture == null)
        {
            icon.enabled = false;
        }

        if(playerSettingsButton != null)
        {
            // The settings button is visible only when PlayerSettingsMenu reports settings for
            // this player.
            playerSettingsButton.SetActive(PlayerSettingsMenu.HaveSettingsForPlayer(player));
        }
    }

    /// <summary>
    /// The ID text is visible only with cheats enabled or in a debug build, and its text is written
    /// only in that case.
    /// </summary>
    protected void SetID(long playerID)
    {
        idText.gameObject.SetActive(Ekapeli.CheatsEnabled || Game.IsDebugBuild);
        if (idText.gameObject.activeSelf)
        {
            idText.text = playerID.ToString();
        }
    }

    /// <summary>
    /// Converts milliseconds to "Xh Ym" from one hour upward and to whole minutes below that. For
    /// example, 5,400,000 ms gives "1h 30m".
    /// </summary>
    public static string GetPlayTimeString(long milliseconds)
    {
        TimeSpan playTimeTS = TimeSpan.FromMilliseconds(milliseconds);
        if (playTimeTS.TotalHours >= 1)
        {
            // If over one hour, show as "-h -m"
            return string.Format("{0}h {1}m", (int)playTimeTS.TotalHours, Mathf.RoundToInt(playTimeTS.Minutes));
        }
        else
        {
            // Rounds up, so any non-zero time under a minute shows as "1m", 90,000 ms shows as
            // "2m", and 0 shows as "0m".
            return string.Format("{0}m", Mathf.CeilToInt((float)playTimeTS.TotalMinutes));
        }
    }
    
    /// <summary>
    /// Returns "-" for a default DateTime (zero ticks) or any year before 2010, treating these as
    /// unset. Otherwise it shifts the value by the local UTC offset before formatting. In a zone
    /// two hours ahead of UTC, diff is minus two hours, so the time moves two hours later, which
    /// can change the shown day near midnight.
    /// </summary>
    private static string GetDateString(DateTime dateTime)
    {
        if (dateTime.Ticks == 0 || dateTime.Year < 2010)
        {
            return "-";
        }
        else
        {
            TimeSpan diff = DateTime.UtcNow - DateTime.Now;
            dateTime -= diff;
            return dateTime.ToString(dateFormat);
        }
    }

    public enum ElementType
    {
        PlayerCard,
        GroupCard
    }

    /// <summary>
    /// For player cards, a forced click or a click in Normal mode expands the card through the
    /// manager. A plain click in Selection mode flips the toggle, which then runs SelectionToggled.
    /// Group cards react only in Selection mode, and clicks on them in Normal mode do nothing.
    /// </summary>
    protected virtual void CardClicked(bool forceExpand = false)
    {
        if (elementType == ElementType.PlayerCard)
        {
            if (forceExpand || manager.CurrentMode == PlayerManager.PlayerManagerMode.Normal)
            {
                // Player not selected -> show stats for this player
                manager.ExpandCard(this);
            }
            else if (!forceExpand && manager.CurrentMode == PlayerManager.PlayerManagerMode.Selection)
            {
                selectionToggle.isOn = !selectionToggle.isOn;
            }
        }
        else
        {
            if (manager.CurrentMode == PlayerManager.PlayerManagerMode.Selection)
            {
                selectionToggle.isOn = !selectionToggle.isOn;
            }
        }
    }

    /// <summary>
    /// Selecting any card puts the manager into Selection mode. Deselecting counts the remaining
    /// selection and returns to Normal mode when none is left. The rename button is updated only on
    /// the deselect path and is interactable only when exactly one item stays selected.
    /// </summary>
    private void SelectionToggled(bool selected)
    {
        if (selected)
        {
            manager.CurrentMode = PlayerManager.PlayerManagerMode.Selection;
        }
        else
        {
            int playersSelected = manager.CountSelectedPlayers();
            if (playersSelected <= 0)
            {
                manager.CurrentMode = PlayerManager.PlayerManagerMode.Normal;
            }
            if (manager.renameGroupButton != null)
            {
                manager.renameGroupButton.GetComponent<Button>().interactable = playersSelected == 1;
            }
        }
    }

    /// <summary>
    /// Only CreationDate and TotalCorrectPercentage show the area, using sortFieldText as the
    /// label. The percentage is stored as a fraction and rounded, so 0.856 is shown as "86%". The
    /// other known fields hide the area.
    /// </summary>
    internal void UpdateDynamicField(PlayerManagerSort.SortField fieldType, string sortFieldText)
    {
        // Cards without a dynamic field area skip all of this.
        if (dynamicFieldArea == null)
            return;

        bool showDynamicField = true;

        switch (fieldType)
        {
            case PlayerManagerSort.SortField.CreationDate:
                
                dynamicFieldName.text = sortFieldText;
                dynamicFieldValue.text = createdTimeStr;
                break;

            case PlayerManagerSort.SortField.TotalCorrectPercentage:
                dynamicFieldName.text = sortFieldText;
                dynamicFieldValue.text = $"{Mathf.RoundToInt(totalCorrectPercentage * 100)}%";
                break;

            case PlayerManagerSort.SortField.None:
            case PlayerManagerSort.SortField.PlayerName:
            case PlayerManagerSort.SortField.PlayTime:
            case PlayerManagerSort.SortField.LastPlayedDate:
            case PlayerManagerSort.SortField.AlertLevel:
                showDynamicField = false;
                break;

            // An unknown sort field is logged and the area is hidden.
            default:
                showDynamicField = false;
                Debug.LogError("Unhandled field type: " + fieldType);
                break;
        }

        dynamicFieldArea.SetActive(showDynamicField);
    }

    /// <summary>
    /// Group cards have no playerRef, so for them this logs an error and returns. Otherwise it
    /// switches to the menu named "PlayerSettingsMenu", and the callback passes this card's player
    /// and manager into it.
    /// </summary>
    public void OpenPlayerSettingsMenu()
    {
        if(playerRef == null)
        {
            Debug.LogError("No player ref??");
            return;
        }

        MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", (GameObject menu) =>
        {
            var playerSettingsMenu = menu.GetComponent<PlayerSettingsMenu>();
            playerSettingsMenu.CurrentPlayer = playerRef;
            playerSettingsMenu.ManagerRef = manager;
        });
    }
}
