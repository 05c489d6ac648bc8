/*
 * Holds an adaptation's state for one item: the trial item, a list of distractor letters with
 * probabilities, a knowledge value, and flags for extra training and initial knowledge.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation {
    public class LetterAdaptationItemDistractor
    {
        public string	letter;
        public float	probability;
    }

    public class LetterAdaptationItem
    {
        public TrialItem						item;
        public List<LetterAdaptationItemDistractor>	distractorQueue = new List<LetterAdaptationItemDistractor>();
        public bool								isInExtraTraining;
        public float							knowledge;
        public int                              index;
        public bool                             initiallyKnown;

        public override string ToString()
        {
            // Shows the item's rich text, and throws when item is null.
            return item.RichText;
        }
    }
}
