/*
 * Runs a level that ends once numberOfTrials first-try correct answers are counted. When
 * trialItems is empty it builds its own practice trials; otherwise it defers to the base
 * pseudo-random adaptation. Practice trials use an easy level from 2 down to 0, where 2 shows the
 * target and one distractor, 1 adds a highlight on the correct item, and 0 shows the target alone.
 * A first-try correct answer raises the level and draws a new target. Any other non-canceled
 * result lowers it and reuses the stored trial. A canceled result only flags a redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.ingame;

namespace QuateVia.adaptation {
  class VariableLengthLevelAdaptation : PseudoRandomAdaptation {
    int correctAnswersCount = 0;
    int easyLevel = 0;
    bool easyStarted = false;
    Trial nextEasyTrial = null;
    TargetSelector targetSelector = new TargetSelector();
    Random rand = new Random();

    public VariableLengthLevelAdaptation() {}

    public override Trial GetNextTrialInternal() {
      // Only CorrectOnFirst results raise correctAnswersCount, so with numberOfTrials at 5 the
      // level runs until five first-try answers, however many misses come between them.
      if (correctAnswersCount >= numberOfTrials) {
        return null;
      }
      if (trialItems.Count == 0) {
        nextEasyTrial = GetNextEasyTrial();
        // The stored trial is kept for a redo or a retry at an easier level, so callers get a
        // clone of it.
        return nextEasyTrial.Clone();
      } else {
        return base.GetNextTrialInternal();
      }
    }

    private Trial GetNextEasyTrial() {
      // The first practice trial starts at level 2: target plus one distractor, no highlight.
      if (!easyStarted) {
        easyLevel = 2;
      }
      easyStarted = true;
      // After a cancel, the stored trial is returned as it is, so its item order is not
      // reshuffled.
      if (needRedoPreviousTarget && nextEasyTrial != null) {
        return nextEasyTrial;
      }
      Trial trialReturn = new Trial();
      trialReturn.practiceTrial = true;
      if (nextEasyTrial == null) {
        IList<TrialItem> distrs = new List<TrialItem>();
        foreach (TrialItem dist in distractors) {
          distrs.Add(dist.Clone());
        }
        TrialItem target = targetSelector.GetTarget(distrs, rand);
        target.InitItemSound(true);
        distrs.Remove(target);
        target.isTarget = true;
        trialReturn.AddItem(target);

        // On a fresh target, level 0 adds nothing more, so the trial holds only the target.
        switch (easyLevel) {
          case 2: {
            trialReturn.AddItem(distrs[rand.Next(distrs.Count)]);
          } break;
          case 1: {
            trialReturn.AddItem(distrs[rand.Next(distrs.Count)]);
            trialReturn.SetHighlightCorrect(true);
          } break;
          case 0: {
          } break;
        }
      } else {
        // Rebuilds from the stored items, so a retry keeps the same target and distractor; level 0
        // keeps only the target.
        switch (easyLevel) {
          case 2: {
            foreach (var item in nextEasyTrial.Items) {
              trialReturn.AddItem(item.Clone());
            }
          } break;
          case 1: {
            foreach (var item in nextEasyTrial.Items) {
              trialReturn.AddItem(item.Clone());
            }
            trialReturn.SetHighlightCorrect(true);
          } break;
          case 0: {
            foreach (var item in nextEasyTrial.Items) {
              if (item.isTarget) {
                trialReturn.AddItem(item);
              }
            }
          } break;
        }
      }
      trialReturn.Items.Shuffle();
      return trialReturn;
    }

    public override void TrialFinished(TrialResult trialResult,
                                       int answerClickedTimes) {
      // A cancel changes neither the level nor the count and does not reach base.TrialFinished.
      if (trialResult == TrialResult.Canceled) {
        needRedoPreviousTarget = true;
      } else {
        if (trialResult == TrialResult.CorrectOnFirst) {
          correctAnswersCount++;
          // For example, level 1 moves to 2 and level 2 stays at 2 because of the cap; clearing
          // nextEasyTrial makes the next practice trial pick a new target.
          if (easyStarted) {
            nextEasyTrial = null;
            easyLevel++;
            if (easyLevel > 2) {
              easyLevel = 2;
            }
          }
        } else {
          // For example, level 2 drops to 1, which adds the highlight, and level 1 drops to 0,
          // which leaves the target alone. nextEasyTrial is kept, so the same target comes back.
          if (easyStarted) {
              easyLevel--;
              if (easyLevel < 0) {
                easyLevel = 0;
              }
          }
        }
        base.TrialFinished(trialResult, answerClickedTimes);
      }
    }

    public override void SetupAdaptation() { base.SetupAdaptation(); }

    public override void SetContent(IList<string> content) {
      base.SetContent(content);
    }
  }
}
