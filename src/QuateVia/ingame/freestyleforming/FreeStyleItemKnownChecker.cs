/*
 * Tracks, for the current player, which items of each free-style forming trial are known, as a map
 * from trial name to a set of item names stored under ProgressID.FreestyleFormingProgress. Each
 * method reads the map afresh through GetSetting with a null default. It writes the map back with
 * SetSetting only when it changed, so a call that changes nothing saves nothing.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame.freestyleforming;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.ingame.freestyleforming
{
  public class FreeStyleItemKnownChecker : IFreestyleItemKnownCheck
  {
    public bool IsKnown(string trialName, string itemName)
    {
      Dictionary<string, HashSet<string>> freestylePlayerKnown = null;
      freestylePlayerKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);

      // A missing or empty map means nothing is known yet, and an unknown trial name also gives
      // false.
      if ((freestylePlayerKnown == null) || (freestylePlayerKnown.Count <= 0))
      {
        return false;
      }

      if (!freestylePlayerKnown.ContainsKey(trialName))
      {
        return false;
      }

      return freestylePlayerKnown[trialName].Contains(itemName);
    }

    public void SetKnown(string trialName, string itemName, bool known)
    {
      Dictionary<string, HashSet<string>> freestylePlayerKnown = null;
      freestylePlayerKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);

      // A missing map or set is created here but stored only if the item's state actually changes.
      // Adding an item already present, or removing one that is absent, returns without saving.
      if (freestylePlayerKnown == null)
      {
        freestylePlayerKnown = new Dictionary<string, HashSet<string>>();
      }
        
      HashSet<string > trialKnown;
      freestylePlayerKnown.TryGetValue(trialName, out trialKnown);
      if (trialKnown == null)
      {
        trialKnown = new HashSet<string>();
        freestylePlayerKnown[trialName] = trialKnown;
      }

      if (known)
      {
        if (!trialKnown.Contains(itemName))
        {
          trialKnown.Add(itemName);
          PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);
        }
      }
      else
      {
        if (trialKnown.Contains(itemName))
        {
          trialKnown.Remove(itemName);
          PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);
        }
      }
    }

    public bool ClearKnowledge(string trialName)
    {
      Dictionary<string, HashSet<string>> freestylePlayerKnown = null;
      freestylePlayerKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);
      if ((freestylePlayerKnown == null) || (freestylePlayerKnown.Count <= 0))
      {
        return false;
      }
      // Removes the trial's whole set, and returns true only when that trial had an entry and the
      // map was saved.
      if (freestylePlayerKnown.Remove(trialName))
      {
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, freestylePlayerKnown);
        Debug.Log("Cleared FreestyleForming knowledge for: " + trialName);
        return true;
      }

      return false;
    }
  }
}
