/*
 * Tracks per trial whether a named item is known.
 */
using UnityEngine;

public interface IFreestyleItemKnownCheck{
    bool IsKnown(string trialName, string itemName);

    void SetKnown(string trialName, string itemName, bool value);

    bool ClearKnowledge(string trialName);
}
