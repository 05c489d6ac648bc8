/*
 * Picks the first quest in the candidate list that the current player's reading level and progress
 * allow, and returns null when none qualifies. A player whose reading level setting is Letters
 * gets no quest at all. A quest with a non-empty filter is matched by its filter string against
 * completion of three ProgressFeedback progress values and per-index BirdFeathers flags. A quest
 * with no filter is offered once index-0 progress reaches 0.35. List order decides the result,
 * since the loop returns on the first match.
 */
using QuateVia.adventuremap;
using System.Collections.Generic;

public class EkapeliQuestChooser : QuestChooser
{
    public override QuestAsset ChooseQuest(List<QuestAsset> potentialQuests)
    {
        if (QuateVia.player.PlayerHandler.CurrentPlayer != null && QuateVia.player.PlayerHandler.CurrentPlayer.progress != null)
        {
            var readingLevel = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting();
            if (readingLevel == QuateVia.levels.ReadingLevelSetting.Letters)
            {
                return null;
            }
        }
        foreach (var quest in potentialQuests)
        {
            if (quest.filter != null && quest.filter.Length > 0)
            {
                // Each value counts as done only at 1.0 or more. allSkillsDone needs all three, so
                // once everything is complete the LettersDone and WordsDone quests drop out and
                // the final quest takes over.
                var allLettersDone = ProgressFeedback.ProgressPercent(0) >= 1.0f;
                var allSyllablesDone = ProgressFeedback.ProgressPercent(1) >= 1.0f;
                var allWordsDone = ProgressFeedback.ProgressPercent(2) >= 1.0f;
                var allSkillsDone = allLettersDone && allSyllablesDone && allWordsDone;

                var chosen = false;
                
                if (quest.filter == "ekapeliLettersDone")
                {
                    // If the player or progress is missing, the null-coalescing falls back to
                    // false, so the flag reads as unset and only the progress checks decide.
                    if (!(QuateVia.player.PlayerHandler.CurrentPlayer?.progress?.GetFromDictionary(QuateVia.player.ProgressID.BirdFeathers, 0, false) ?? false) && allLettersDone && !allSkillsDone)
                    {
                        chosen = true;
                    }
                }
                else if (quest.filter == "ekapeliWordsDone")
                {
                    if (!(QuateVia.player.PlayerHandler.CurrentPlayer?.progress?.GetFromDictionary(QuateVia.player.ProgressID.BirdFeathers, 1, false) ?? false) && allSyllablesDone && !allSkillsDone)
                    {
                        chosen = true;
                    }
                }
                else if (quest.filter == "EkapeliBirdQuestFinal")
                {
                    if (allSkillsDone)
                    {
                        chosen = true;
                    }
                }
                else if (quest.filter == "ekapeliBirdEncouragement")
                {
                    // A quest with this filter is never chosen here.
                    chosen = false;
                }
                else if (quest.filter == "ekapeliIntroQuest")
                {
                    chosen = true;
                }
                else
                {
                    // An unrecognised filter is logged but still offered, so a new filter string
                    // passes through without any condition.
                    UnityEngine.Debug.Log("EkapeliQuestChooser encountered quest " + quest.name + " with filter: " + quest.filter);
                    chosen = true;
                }

                if (!chosen)
                {
                    continue;
                }

                return quest;
            }
            else
            {
                // An unfiltered quest is skipped until index-0 progress reaches 0.35. At 0.2, for
                // example, the loop moves on to the next candidate.
                if (ProgressFeedback.ProgressPercent(0) < 0.35f)
                {
                    continue;
                }

                return quest;
            }
        }

        return null;
    }
}
