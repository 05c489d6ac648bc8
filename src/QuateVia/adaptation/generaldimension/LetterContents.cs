/*
 * Wraps a LetterDimension behind the Contents interface used by the adaptation, passing most calls
 * straight through. It can build the dimension from letter text or take a finished one. When
 * exactly one correct answer was visible, it also records the player's choice against the wrong
 * options in LetterKnowledge.
 */
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.Analysis;
using QuateVia.ingame;
using Protobuf = QuateVia.Protobuf;

namespace QuateVia.adaptation.generaldimension{
public class LetterContents : Contents {
    private const ContentType contentType = ContentType.Letters;
    private LetterDimension letterDimension;

    public LetterContents(string contentsText, string contentName, int maxItems, int forceDistractors, TargetSelector targetSelector) {
        // maxItems - 1 leaves room for the target, e.g. 6 items give 5 distractors; 3 targets are
        // used for hard trials and onlyHard is off.
        this.letterDimension = new LetterDimension(ContentType.Letters, "Letters", contentsText, contentName, RequirementType.knowsNothing, new LetterDistractorGenerator(maxItems - 1, forceDistractors), 3, false, targetSelector);
    }

    /// <summary>
    /// Construct Letters with an existing content.
    /// </summary>
    /// <param name="letterDimension"></param>
    public LetterContents(LetterDimension letterDimension) {
        this.letterDimension = letterDimension;
    }

    public override Trial GetNextTrial() {
        return letterDimension.GetNextTrial();
    }

    public override float GetPercentageKnown() {
        return letterDimension.GetPercentageKnown();
    }

    public override float GetCorrectPercentage() {
        return letterDimension.GetCorrectPercentage();
    }

    public override float GetCorrectPercentageWeighed() {
        return letterDimension.GetCorrectPercentageWeighed();
    }

    /// <summary>
    /// Counts items in the dimension's content list that GeneralDimension.IsKnown accepts.
    /// </summary>
    public int GetKnownItemsCount() {
        int knownLetters = 0;
        for (int i = 0, count = letterDimension.difficultyAdjustedContent.Count; i < count; i++) {
            ContentData cData = letterDimension.difficultyAdjustedContent[i];
            if (GeneralDimension.IsKnown(cData)) {
                knownLetters++;
            }
        }

        return knownLetters;
    }

    public override ContentType GetContentType() {
        return ContentType.Letters;
    }

    public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount) {
        this.letterDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
    }

    public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible) {
        letterDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);

        // Recorded only when exactly one correct item was on screen, since
        // correctAnswersVisible[0] must be that target.
        if (correctAnswersVisible.Count == 1) {
            LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
        }
    }

    public override string PrintState() {
        return this.letterDimension.PrintState();
    }

    public override bool ContainsItem(string item) {
        return this.letterDimension.ContainsItem(item);
    }

    public override string GetName() {
        return this.letterDimension.GetName();
    }

    public List<ContentData> getContentData() {
        // Returns the list itself, which loadContent may share with other dimensions loaded under
        // the same content name.
        return this.letterDimension.difficultyAdjustedContent;
    }

    public override int GetReachedDimensionIndex() {
        return this.letterDimension.GetLatestKnownDimensionIndex();
    }
}
}
