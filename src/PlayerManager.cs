using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;

/// <summary>
/// The player manager screen: the players of the current group as cards, which can be sorted,
/// expanded to show their stats, or selected together. Archived players are left out of the
/// player selector and of this screen.
/// </summary>
public class PlayerManager : GameModule
{
    /// <summary>
    /// Set by the button that opens the screen once the user's password was asked and accepted.
    /// </summary>
    public static bool PasswordVerifiedPriorEntering { get; set; }

    /// <summary>
    /// Loaded from the current user on first use, dropped by ResetArchivedList.
    /// </summary>
    private static PlayerGroup archivedGroup;

    public enum PlayerManagerMode
    {
        Normal,
        Selection
    }

    [Header("PlayerManager")]
    public PlayerGroupList playerGroupList;
    public PlayerManagerElement playerCardPrefab;
    public Transform cardContainer;
    public PlayerManagerExpandedElement expandedCard;
    public CanvasGroup background;
    public GameObject renameGroupButton;
    /// <summary>
    /// Shown only in selection mode (e.g. archive, share, assign to group).
    /// </summary>
    public GameObject selectionButtons;
    public PlayerManagerSort[] sortButtons;

    [Range(0f, 1f)]
    public float dimmedBackgroundAlpha = 0.3f;

    private PlayerManagerMode currentMode = PlayerManagerMode.Normal;
    private readonly List<PlayerManagerElement> cards = new List<PlayerManagerElement>();
    private readonly Dictionary<long, Texture2D> thumbnails = new Dictionary<long, Texture2D>();
    private PlayerManagerSort currentSort;
    private string currentSortText;

    public static bool IsArchived(long playerID)
    {
        if (archivedGroup == null)
        {
            User user = UserHandler.Instance != null ? UserHandler.Instance.CurrentUser : null;
            if (user == null)
                return false;
            archivedGroup = user.LoadArchivedGroup();
        }
        return archivedGroup != null && archivedGroup.ContainsPlayerID(playerID);
    }

    public static void ResetArchivedList()
    {
        archivedGroup = null;
    }

    /// <summary>
    /// Leaving selection mode clears every selection.
    /// </summary>
    public PlayerManagerMode CurrentMode
    {
        get { return currentMode; }
        set
        {
            currentMode = value;
            if (currentMode == PlayerManagerMode.Normal)
            {
                foreach (var card in cards)
                {
                    if (card.selectionToggle != null && card.selectionToggle.isOn)
                        card.selectionToggle.isOn = false;
                }
            }
            if (selectionButtons != null)
                selectionButtons.SetActive(currentMode == PlayerManagerMode.Selection);
        }
    }

    private void Start()
    {
        ResetArchivedList();
        if (expandedCard != null)
            expandedCard.gameObject.SetActive(false);
        CurrentMode = PlayerManagerMode.Normal;
        User user = UserHandler.Instance.CurrentUser;
        if (user != null && user.CurrentGroup != null)
            OnPlayerGroupChanged(user.CurrentGroup.groupID);
    }

    /// <summary>
    /// Shows the players of the group, which becomes the user's current group.
    /// </summary>
    public void OnPlayerGroupChanged(long groupID)
    {
        User user = UserHandler.Instance.CurrentUser;
        if (user == null)
            return;
        PlayerGroup group = user.LoadPlayerGroup(groupID);
        if (group == null)
            return;
        user.CurrentGroup = group;
        ResetArchivedList();
        ExpandCard(null);
        CurrentMode = PlayerManagerMode.Normal;
        PopulateCards(group);
    }

    private void PopulateCards(PlayerGroup group)
    {
        foreach (var card in cards)
        {
            if (card != null)
                Destroy(card.gameObject);
        }
        cards.Clear();

        if (playerCardPrefab == null || cardContainer == null)
            return;

        foreach (Player player in new List<Player>(group.iterablePlayers))
        {
            if (player == null || IsArchived(player.playerID))
                continue;
            PlayerManagerElement card = Instantiate(playerCardPrefab, cardContainer, false);
            card.Init(player, this);
            cards.Add(card);
        }

        if (currentSort != null)
            Sort(currentSort, currentSort.sortValue, currentSortText);
    }

    public int CountSelectedPlayers()
    {
        int count = 0;
        foreach (var card in cards)
        {
            if (card.elementType == PlayerManagerElement.ElementType.PlayerCard && card.selectionToggle != null && card.selectionToggle.isOn)
                count++;
        }
        return count;
    }

    public List<Player> GetSelectedPlayers()
    {
        var players = new List<Player>();
        foreach (var card in cards)
        {
            if (card.elementType == PlayerManagerElement.ElementType.PlayerCard && card.selectionToggle != null && card.selectionToggle.isOn)
                players.Add(card.playerRef);
        }
        return players;
    }

    /// <summary>
    /// Opens the expanded stats card for the card, or hides it for null.
    /// </summary>
    public void ExpandCard(PlayerManagerElement card)
    {
        if (expandedCard == null)
            return;
        if (card == null)
        {
            expandedCard.gameObject.SetActive(false);
            return;
        }
        expandedCard.gameObject.SetActive(true);
        expandedCard.SetupExpandedCard(this, card);
        expandedCard.AnimateIn(card.transform.position);
    }

    public void DimBackground()
    {
        if (background != null)
            background.alpha = dimmedBackgroundAlpha;
    }

    public void RestoreBackground()
    {
        if (background != null)
            background.alpha = 1f;
    }

    /// <summary>
    /// Thumbnails are read from disk once per player while the screen is open.
    /// </summary>
    public Texture2D getCachedThumbnail(Player player)
    {
        Texture2D thumbnail;
        if (!thumbnails.TryGetValue(player.playerID, out thumbnail))
        {
            thumbnail = player.LoadThumbnail();
            thumbnails[player.playerID] = thumbnail;
        }
        return thumbnail;
    }

    /// <summary>
    /// Orders the cards by the header's field: sortValue 1 ascending, -1 descending, 0 the group's
    /// own order. The other headers are reset and every card shows the field.
    /// </summary>
    public void Sort(PlayerManagerSort sorter, int sortValue, string sortFieldText)
    {
        if (sortButtons != null)
        {
            foreach (var other in sortButtons)
            {
                if (other != null && other != sorter)
                    other.SetSortValue(0);
            }
        }
        sorter.SetSortValue(sortValue);
        currentSort = sorter;
        currentSortText = sortFieldText;

        var field = sortValue == 0 ? PlayerManagerSort.SortField.None : sorter.sortField;
        var sorted = new List<PlayerManagerElement>(cards);
        if (field != PlayerManagerSort.SortField.None)
        {
            Comparison<PlayerManagerElement> compare = GetComparison(field);
            sorted.Sort((a, b) => sortValue * compare(a, b));
        }
        for (int i = 0; i < sorted.Count; i++)
        {
            sorted[i].transform.SetSiblingIndex(i);
            sorted[i].UpdateDynamicField(field, sortFieldText);
        }
    }

    private static Comparison<PlayerManagerElement> GetComparison(PlayerManagerSort.SortField field)
    {
        switch (field)
        {
            case PlayerManagerSort.SortField.PlayTime:
                return (a, b) => a.playTimeValue.CompareTo(b.playTimeValue);
            case PlayerManagerSort.SortField.CreationDate:
                return (a, b) => a.createdTimeValue.CompareTo(b.createdTimeValue);
            case PlayerManagerSort.SortField.LastPlayedDate:
                return (a, b) => a.lastPlayedTimeValue.CompareTo(b.lastPlayedTimeValue);
            case PlayerManagerSort.SortField.TotalCorrectPercentage:
                return (a, b) => a.totalCorrectPercentage.CompareTo(b.totalCorrectPercentage);
            case PlayerManagerSort.SortField.AlertLevel:
                return (a, b) => a.AlertLevelDetailed.CompareTo(b.AlertLevelDetailed);
            default:
                return (a, b) => string.Compare(a.playerName, b.playerName, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Opens the dialog that names a new group.
    /// </summary>
    public void CreateNewPlayerGroup()
    {
        MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog");
    }

    public override bool ExitModule()
    {
        PasswordVerifiedPriorEntering = false;
        Game.Instance.ActivateModule(SceneName.PlayerSelector);
        return true;
    }
}
