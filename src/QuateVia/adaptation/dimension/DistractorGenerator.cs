/*
 * Contract for producing distractor items around a target item, optionally scaled by a percentage,
 * and for receiving each finished trial's result.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension
{
    public interface DistractorGenerator
    {
        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target,
            ContentData content, float percentage);

        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target,
            ContentData content);

        void TrialFinished(string target, TrialResult trialResult);

        int GetMaxDistractors();

    }

    /// <summary>
    /// Levels of prior knowledge that a learner is assumed to have.
    /// </summary>
    public enum RequirementType
    {
        knowsNothing,
        knowsCharacters,
        knowsAlphabetAndSyllableStructure
    }
}
