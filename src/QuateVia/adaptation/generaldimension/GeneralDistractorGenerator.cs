/*
 * Picks distractor items for a trial target and adapts how many to show for each item.
 * TrialFinished raises the count stored in PlayerKnowledge by one after a CorrectOnFirst result,
 * up to the maximum, and lowers it by one otherwise, never below 1. GetDistractors reads that
 * count and builds a weighted pool of candidates from the item's instances and listed distractors.
 * It then draws distinct items from the pool.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;
using SerializeField = UnityEngine.SerializeField;

namespace QuateVia.adaptation.generaldimension{
public class GeneralDistractorGenerator : DistractorGenerator {

    /// <summary>
    /// Any positive value replaces both the maximum and the count read from PlayerKnowledge in
    /// GetDistractors.
    /// </summary>
    private readonly int forceDistractors;

    /// <summary>
    /// How many max distractors there are
    /// </summary>
    private int maxDistractorsCount;

    private const bool preferSimilarDistractors = true;

    public GeneralDistractorGenerator(int forceDistractors) {
        this.maxDistractorsCount = 4;
        this.forceDistractors = forceDistractors;
        if (forceDistractors > 0) {
            maxDistractorsCount = forceDistractors;
        }
    }

    /// <summary>
    /// A stored count below 1 is treated as 1. For example, with count 2 and maximum 4, a correct
    /// result stores 3 and any other result stores 1; at 1, failures leave the count unchanged.
    /// </summary>
    public void TrialFinished(string structure, TrialResult trialResult) {
        int distractorsCount = PlayerKnowledge.GetDistractorsCount(structure);
        if (distractorsCount < 1) {
            distractorsCount = 1;
        }

        if (trialResult == TrialResult.CorrectOnFirst) {
            if (distractorsCount < this.maxDistractorsCount) {
                PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
            }
        } else if (distractorsCount > 1) {
            PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
        }
    }

    /// <summary>
    /// Without a correct percentage, the distractors are chosen as for a target answered right
    /// every time.
    /// </summary>
    public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content) {
        return GetDistractors(adjustedContentDimension, target, content, 1f);
    }

    public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage) {
        int distractors2 = PlayerKnowledge.GetDistractorsCount(content.content);

        distractors2 = Math.Min(this.maxDistractorsCount, distractors2);
        if (forceDistractors > 0) {
            distractors2 = forceDistractors;
        }

        // A stored count below 1 is also written back as 1.
        if (distractors2 < 1) {
            distractors2 = 1;
            PlayerKnowledge.SetDistractorsCount(content.content, 1);
        }

        var targetMastered = percentage < GeneralDimension.target_correct_percentage_items;

        // Each candidate enters once, plus 3 copies when its known state equals targetMastered. It
        // gets 3 more copies when targetMastered is false and the target starts with the
        // candidate's first character. A candidate matching both rules fills 7 slots, making it
        // more likely to be drawn.
        var trialPool = new List<string>();
        for (int i = 0; i < content.instances.Count; i++) {
            string item = content.instances[i];
            if (!item.EqualsIgnoreCase(target.RichText) && !trialPool.Contains(item)) {
                trialPool.Add(item);

                // Options from the same knowledge category.
                if (targetMastered == GeneralDimension.isKnown(item)) {
                    for (int n = 0; n < 3; n++) {
                        trialPool.Add(item);
                    }
                }
                // Fewer features when target is learnt.
                // Aims to lower feedback by considering graphemes and their sounds as one.
                if (!targetMastered && target.RichText.StartsWith(item.Substring(0, 1))) {
                    for (int n = 0; n < 3; n++) {
                        trialPool.Add(item);
                    }
                }
            }
        }
        // Extra distractors get only the first-character rule, with 2 copies, so at most 3 slots
        // each.
        if (content.distractors != null) {
            for (int i = 0; i < content.distractors.Count; i++) {
                string item = content.distractors[i];
                if (!item.EqualsIgnoreCase(target.RichText) && !trialPool.Contains(item)) {
                    trialPool.Add(item);
                    if (!targetMastered && target.RichText.StartsWith(item.Substring(0, 1))) {
                        for (int n = 0; n < 2; n++) {
                            trialPool.Add(item);
                        }
                    }
                }
            }
        }

        var distractors = new List<TrialItem>();
        // Each draw removes every copy of the chosen item, ignoring case, so distractors are
        // distinct; if the pool runs out first, fewer are returned than requested.
        for (int i = 0; i < distractors2 && trialPool.Count > 0; i++) {
            int rnd = RandRange.RandInt(0, trialPool.Count);
            var newDistractor = trialPool[rnd];
            trialPool.RemoveAt(rnd);
            for (var j = trialPool.Count - 1; j >= 0; j--) {
                var item = trialPool[j];
                if (item.EqualsIgnoreCase(newDistractor)) {
                    trialPool.RemoveAt(j);
                }
            }
            distractors.Add(new TrialItem(newDistractor, newDistractor, string.Empty));
        }

        return distractors;
    }

    public int GetMaxDistractors() {
        return this.maxDistractorsCount;
    }
}
}
