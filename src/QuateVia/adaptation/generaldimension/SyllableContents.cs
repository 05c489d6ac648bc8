/*
 * Wraps one syllable GeneralDimension and exposes it through the Contents interface. It can build
 * that dimension from contents text, or accept one that already exists. It forwards every query
 * and trial event to the dimension, and for some calls it changes the arguments on the way.
 */
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension
{
    public class SyllableContents : Contents {
        private const ContentType contentType = ContentType.Syllables;

        /// <summary>
        /// Builds a Syllables dimension labelled "Syllables". The dimension requires
        /// knowsCharacters on the given letter contents, and its distractor generator is created
        /// with 0. The 4, false and target selector are passed on as they are.
        /// </summary>
        public SyllableContents(string contentsText,string contentName, Contents letterContents, TargetSelector targetSelector) {
            syllableDimension = new GeneralDimension(ContentType.Syllables, contentsText, contentName, "Syllables", RequirementType.knowsCharacters, letterContents,new GeneralDistractorGenerator(0), 4, false, targetSelector);
        }
        
        /// <summary>
        /// Uses the dimension passed in, with no check; a null here makes every later call fail.
        /// </summary>
        public SyllableContents(GeneralDimension syllableDimension)
        {
            this.syllableDimension = syllableDimension;
        }

        public GeneralDimension syllableDimension { get; private set; }

        public override Trial GetNextTrial()
        {
            return syllableDimension.GetNextTrial();
        }
        
        public override float GetPercentageKnown()
        {
            return syllableDimension.GetPercentageKnown();
        }

        public override float GetCorrectPercentage()
        {
            return syllableDimension.GetCorrectPercentage();
        }
        
        public override ContentType GetContentType()
        {
            // Returns the constant instead of asking the dimension, so it stays Syllables even
            // when the dimension passed in was built with a different type.
            return ContentType.Syllables;
        }

        public override string GetName()
        {
            return syllableDimension.GetName();
        }

        public override int GetReachedDimensionIndex()
        {
            // The reached index is the dimension's latest known index.
            return syllableDimension.GetLatestKnownDimensionIndex();
        }
        
        public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount)
        {
            // Always passes true as the second argument; itemCount and repeatCount are forwarded
            // unchanged.
            syllableDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }
        
        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible)
        {
            // Only the selected item and the knowledge change are forwarded; the two lists of
            // visible answers are dropped.
            syllableDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState()
        {
            return syllableDimension.PrintState();
        }

        public override bool ContainsItem(string item) {
            return syllableDimension.ContainsItem(item);
        }

        public override float GetCorrectPercentageWeighed() {
            return syllableDimension.GetCorrectPercentageWeighed();
        }
    }
}
