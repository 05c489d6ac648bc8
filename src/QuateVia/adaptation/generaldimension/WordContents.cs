/*
 * Word counterpart of the syllable wrapper. It either builds a Words GeneralDimension from
 * contents text or takes one given to it. Every Contents call is then forwarded to that dimension.
 */
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension
{
    public class WordContents : Contents
    {
        private const ContentType contentType = ContentType.Words;

        public WordContents(string contentsText, string contentsName, Contents letterContents, 
            TargetSelector targetSelector)
        {
            // The dimension is labelled "Words" and depends on the letter contents through
            // knowsCharacters. The distractor generator is created with 0, and the remaining
            // arguments are passed through.
            this.wordDimension = new GeneralDimension(ContentType.Words, contentsText, contentsName, "Words", RequirementType.knowsCharacters, letterContents, new GeneralDistractorGenerator(0), 4, false, targetSelector);
        }
        
        public WordContents(GeneralDimension wordDimension)
        {
            // No null check, so a null dimension only fails later, at the first forwarded call.
            this.wordDimension = wordDimension;
        }

        public GeneralDimension wordDimension { get; private set; }

        public override Trial GetNextTrial()
        {
            return wordDimension.GetNextTrial();
        }
        
        public override float GetPercentageKnown()
        {
            return wordDimension.GetPercentageKnown();
        }

        public override float GetCorrectPercentage()
        {
            return wordDimension.GetCorrectPercentage();
        }
        
        public override float GetCorrectPercentageWeighed() {
            return wordDimension.GetCorrectPercentageWeighed();
        }

        public override ContentType GetContentType()
        {
            // Fixed as Words, whatever type the wrapped dimension actually has.
            return ContentType.Words;
        }

        public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount)
        {
            // Forwards the trial outcome with true as the second argument.
            wordDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }
        
        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible)
        {
            // Passes on only the selected item and the knowledge change; the visible correct and
            // wrong answer lists are not used.
            wordDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState()
        {
            return wordDimension.PrintState();
        }

        public override bool ContainsItem(string item) {
            return wordDimension.ContainsItem(item);
        }

        public override string GetName()
        {
            return wordDimension.GetName();
        }

        public override int GetReachedDimensionIndex()
        {
            // Reports the dimension's latest known index as the reached index.
            return wordDimension.GetLatestKnownDimensionIndex();
        }
    }
}
