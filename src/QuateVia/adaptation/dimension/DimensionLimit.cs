/*
 * Decides when a content type's dimension limit still holds, and fires the named triggers that
 * lift it. A DimensionLimit stays active while the current player's progress fails
 * CheckAdaptationTriggers for its trigger names, or while any listed level has not been passed. A
 * DimensionTrigger counts as reached once a GeneralDimensionAdaptation meets its positive
 * dimension and knowledge thresholds. ApplyTrigger then records its name, queues its levels and
 * calls the waiting listeners once.
 */
using QuateVia.adaptation.generaldimension;
using QuateVia.player;

namespace QuateVia.adaptation.dimension {
  public class DimensionLimit {
    public ContentType targetContent;
    public int dimensionLimitIndex;
    public string[] triggerNames;
    public string[] levelsPassed;

    public DimensionLimit(ContentType contentType, int dimensionLimit,
                          string triggerName, params string[] levelsPassed) {
      targetContent = contentType;
      dimensionLimitIndex = dimensionLimit;
      triggerNames = new string[] {triggerName};
      this.levelsPassed = levelsPassed;
    }

    public DimensionLimit(ContentType contentType, int dimensionLimit,
                          string[] triggerNames,
                          params string[] levelsPassed) {
      targetContent = contentType;
      dimensionLimitIndex = dimensionLimit;
      this.triggerNames = triggerNames;
      this.levelsPassed = levelsPassed;
    }

    /// <summary>
    /// A null triggerNames skips the trigger check, and a null or empty levelsPassed skips the
    /// level check; with both absent the limit is never active.
    /// </summary>
    public bool isActive() {
      if (triggerNames != null &&
          !PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(
              triggerNames)) {
        return true;
      }

      if (levelsPassed != null && levelsPassed.Length > 0) {
        var playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
        // One unpassed level is enough: if one listed level was passed twice and another never,
        // the result is true.
        foreach (var levelPassed in levelsPassed) {
          if (playedLevels.GetTimesPassed(levelPassed) <= 0) {
            return true;
          }
        }
      }

      return false;
    }
  }

  public class DimensionTrigger {
    public string name;
    public ContentType contentType;

    public float knowledgeReachedTrigger =
        -1;  // means this prevented trigger checking percentage

    public int dimensionReachedTrigger =
        -1;  // means this prevented trigger checking dimension

    public string[] queueLevels;
    private System.Collections.Generic.List<QuateVia.DefaultDelegate> triggerListeners;

    public DimensionTrigger(string name, ContentType contentType,
                            float knowledgeTrigger = -1, int dimensionTrigger = -1,
                            params string[] queueLevels) {
      this.name = name;
      this.contentType = contentType;
      knowledgeReachedTrigger = knowledgeTrigger;
      dimensionReachedTrigger = dimensionTrigger;
      this.queueLevels = queueLevels;
    }

    public bool TriggerReached(GeneralDimensionAdaptation gda) {
      // Only a positive threshold is checked, so the default of -1, or 0, turns the dimension
      // condition off.
      if (dimensionReachedTrigger > 0) {
        var reachedDimension = gda.GetReachedDimension(contentType);
        if (reachedDimension < dimensionReachedTrigger) {
          return false;
        }
      }

      // The knowledge condition works the same way: a known percentage below the threshold fails,
      // and one equal to it passes.
      if (knowledgeReachedTrigger > 0) {
        var percentageKnown = gda.GetPercentageKnown(contentType);
        if (percentageKnown < knowledgeReachedTrigger) {
          return false;
        }
      }

      // With both thresholds at or below zero, the trigger counts as reached at once.
      return true;
    }

    /// <summary>
    /// The list is created on first use and cleared by ApplyTrigger, so a listener added later
    /// waits for the next ApplyTrigger call.
    /// </summary>
    public void AddTriggerEnabledListener(QuateVia.DefaultDelegate triggerListener) {
      if (triggerListeners == null) {
        triggerListeners = new System.Collections.Generic.List<QuateVia.DefaultDelegate>();
      }

      triggerListeners.Add(triggerListener);
    }

    public void ApplyTrigger(PlayerProgress playerProgress) {
      if (QuateVia.Game.IsDebugBuild) {
        UnityEngine.Debug.Log("<color=green>Dimension trigger " + name +
                              " reached</color>");
      }

      // The name goes into the progress passed in, while queued levels go to the current player's
      // progress; these differ if another progress object is given.
      playerProgress.AddAdaptationTrigger(name);

      if (queueLevels != null && queueLevels.Length > 0) {
        if (QuateVia.Game.IsDebugBuild) {
          UnityEngine.Debug.Log("Queuing levels: " +
                                queueLevels.ArrToString(","));
        }

        PlayerHandler.CurrentPlayer.progress.AddRangeToList(
            ProgressID.levelQueue, queueLevels);
      }

      // Listeners run in the order they were added and are then dropped, so each registration
      // fires at most once.
      if (triggerListeners != null) {
        foreach (QuateVia.DefaultDelegate triggerListener in triggerListeners) {
          triggerListener();
        }

        triggerListeners = null;
      }
    }
  }
}
