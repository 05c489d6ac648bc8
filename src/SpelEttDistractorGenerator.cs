/*
 * Contract for a distractor source that builds distractor items for a target and reports minimum,
 * maximum and knowledge-threshold counts.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.ingame;

public interface SpelEttDistractorGenerator
{
    List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content);

    void trialFinished(string content, TrialResult trialResult);

    int getMaxDistractorsToKnow();

    int getMaxDistractors();

    int getMinDistractors();

}
