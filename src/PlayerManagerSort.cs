using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Column header button for the profile list; sortValue is 0 for unsorted, 1 for ascending arrow,
/// -1 for descending arrow.
/// </summary>
public class PlayerManagerSort : MonoBehaviour
{
    public SortField sortField;

    /// <summary>
    /// Type of sort
    /// </summary>
    public enum SortField
    {
        /// <summary>
        /// No sort, "natural" order
        /// </summary>
        None = -1,

        /// <summary>
        /// Sorts by player name
        /// </summary>
        PlayerName,

        /// <summary>
        /// Sorts by time played in game
        /// </summary>
        PlayTime,

        /// <summary>
        /// Sorts by profile creation date
        /// </summary>
        CreationDate,

        /// <summary>
        /// Sorts by date of latest play
        /// </summary>
        LastPlayedDate,

        /// <summary>
        /// Sorts by amount of correctly answered questions
        /// </summary>
        TotalCorrectPercentage,

        /// <summary>
        /// Sorts by alert level set by a teacher
        /// </summary>
        AlertLevel
    }

    public PlayerManager manager;

    public Image up, down;
    public int sortValue = 0;
    public TMP_Text buttonText;

    public int defaultSortDirection = 1; // 1 = normal, -1 = reversed

    // Start is called before the first frame update
    void Start()
    {
        // Every header starts unsorted with both arrows hidden, whatever value was serialized.
        SetSortValue(0);
    }

    public void SetSortValue(int value)
    {
        sortValue = value;
        // Values other than 0, 1 and -1 store the number but leave the arrows unchanged.
        if (sortValue == 0)
        {
            up.gameObject.SetActive(false);
            down.gameObject.SetActive(false);
        }
        else if (sortValue == 1)
        {
            up.gameObject.SetActive(true);
            down.gameObject.SetActive(false);
        }
        else if (sortValue == -1)
        {
            up.gameObject.SetActive(false);
            down.gameObject.SetActive(true);
        }
    }

    public void Clicked()
    {
        // The first click uses this column's default direction; later clicks flip it, so 1 becomes
        // -1 and back.
        if (sortValue == 0)
        {
            sortValue = defaultSortDirection;
        }
        else
        {
            sortValue = -sortValue;
        }

        // The arrows are not updated here; the manager is passed this button and is expected to
        // call SetSortValue.
        manager.Sort(this, sortValue, buttonText.text);
    }
}
