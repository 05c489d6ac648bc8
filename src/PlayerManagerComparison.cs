/*
 * Orders Transforms by data on their PlayerManagerElement component, using one field and direction
 * fixed by the constructor. Compare reads both components on each call and multiplies the field's
 * comparison by the direction, so a direction of -1 reverses the order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class PlayerManagerComparison : IComparer<Transform>
{
    private PlayerManagerSort.SortField field;
    private int direction;

    public PlayerManagerComparison(PlayerManagerSort.SortField field, int direction)
    {
        this.field = field;
        this.direction = direction;
    }

    public int Compare(Transform item1, Transform item2)
    {
        var element1 = item1.GetComponent<PlayerManagerElement>();
        var element2 = item2.GetComponent<PlayerManagerElement>();
        // An item without the component counts as equal to any other item, so it gets no fixed
        // place in the sorted result.
        if(element1 == null || element2 == null)
        {
            return 0;
        }

        switch(field)
        {
            case PlayerManagerSort.SortField.None:
            // None, and any field not listed, makes every pair equal.
            default:
                return 0;
            case PlayerManagerSort.SortField.PlayerName:
                return element1.playerName.CompareTo(element2.playerName) * direction;
            case PlayerManagerSort.SortField.PlayTime:
                return element1.levelTimeValue.CompareTo(element2.levelTimeValue) * direction;
            case PlayerManagerSort.SortField.CreationDate:
                return element1.createdTimeValue.CompareTo(element2.createdTimeValue) * direction;
            case PlayerManagerSort.SortField.LastPlayedDate:
                return element1.lastPlayedTimeValue.CompareTo(element2.lastPlayedTimeValue) * direction;
            case PlayerManagerSort.SortField.TotalCorrectPercentage:
                return element1.totalCorrectPercentage.CompareTo(element2.totalCorrectPercentage) * direction;
            case PlayerManagerSort.SortField.AlertLevel:
                // Ties on AlertLevel fall back to AlertCount, then to AlertLevelDetailed, whose
                // raw difference is used: detailed values 3 and 5 give -2, negative as with
                // CompareTo.
                if (element1.AlertLevel == element2.AlertLevel)
                    if (element1.AlertCount == element2.AlertCount)
                        return (element1.AlertLevelDetailed - element2.AlertLevelDetailed) * direction;
                    else
                        return element1.AlertCount.CompareTo(element2.AlertCount) * direction;
                else
                    return element1.AlertLevel.CompareTo(element2.AlertLevel) * direction;
        }
    }
}
