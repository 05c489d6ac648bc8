/*
 * Serves a fixed story sequence. SetContent parses the content into item groups, prepares each
 * item's sound and marks items whose rich text is "--" as models. GetNextTrialInternal then hands
 * out one group per trial, in order.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class StoryDemoAdaptation : AdaptationBase
    {
        List<List<TrialItem>> groupedSets;
        
        public StoryDemoAdaptation() : base()
        {
            
        }
        
        public override Trial GetNextTrialInternal()
        {
            // SetContent must run first, since groupedSets stays null until then; once every group
            // is consumed this returns null.
            if (groupedSets.Count > 0)
            {
                Trial trial = new Trial();

                IList<TrialItem> itemgroup = groupedSets[0];
                // Removing the head means each group is handed out exactly once.
                groupedSets.RemoveAt(0);
                trial.AddItems(itemgroup);
                return trial;
            }
            return null;
        }

        public override void SetContent(IList<string> content)
        {
            this.groupedSets = this.ParseGroupedSets(content);

            foreach (List<TrialItem> itemgroup in groupedSets)
            {
                foreach (TrialItem item in itemgroup)
                {
                    item.InitItemSound(true);

                    if (item.RichText == "--")
                    {
                        item.itemType = ItemType.MODEL;
                    }
                }
            }
        }

        public override void SetupAdaptation()
        {
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) => 0;

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
         
        }
    }
}
