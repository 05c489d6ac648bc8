/*
 * Holds one trial as a single event of type Trial that carries its own sub-events and the items
 * shown in it. GameLog puts it in its top-level events, appends trial events to trialEvents, and
 * fills in parameters and items through LogTrialValues.
 */
using System.Collections.Generic;

namespace QuateVia.game.Logging
{
    public class GameLogTrial : GameLogEvent
    {
        /// <summary>
        /// trialEvents starts empty. trialLogItems stays null until LogTrialValues, and EventToJSON
        /// skips it while null.
        /// </summary>
        public List<GameLogEvent> trialEvents;
        public List<TrialLogItem> trialLogItems;
        private QuateVia.levels.GameLevel level;

        /// <summary>
        /// The base constructor gets null parameters, which are then replaced with an empty list so
        /// values can be appended.
        /// </summary>
        public GameLogTrial(QuateVia.levels.GameLevel level) : base(GameLogEventType.Trial, (IList<LogEventParameter>)null)
        {
            this.parameters = new List<LogEventParameter>();
            this.level = level;
            trialEvents = new List<GameLogEvent>();
        }

        /// <summary>
        /// Adds only values that differ from their defaults. The item list is replaced on each
        /// call, but parameters accumulate, so a second call repeats the keys.
        /// </summary>
        public void LogTrialValues(QuateVia.adaptation.Trial trial, List<QuateVia.adaptation.TrialItem> trialItems)
        {

            if (trial.contentType != QuateVia.adaptation.ContentType.Undefined)
            {
                parameters.Add(new LogEventParameter("contentType", trial.contentType.ToString()));
            }

            if (trial.ItemCase != QuateVia.adaptation.ItemCase.Undefined)
            {
                parameters.Add(new LogEventParameter("itemCase", trial.ItemCase.ToString()));
            }

            if (trial.practiceTrial)
            {
                parameters.Add(new LogEventParameter("practiceTrial", true.ToString()));
            }

            trialLogItems = new List<TrialLogItem>();
            bool foundTarget = false;
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialLogItem item = GetLogItem(trialItems[i]);
                trialLogItems.Add(item);
                if (item.target)
                {
                    foundTarget = true;
                }
            }


            // Demo levels may lack a target. Any other level without one is reported but still
            // logged.
            if (!foundTarget && level.analysisSettings.levelIntention != QuateVia.levels.LevelIntention.DEMO)
            {
                UnityEngine.Debug.LogError("No target found when logging trial");
            }

        }

        /// <summary>
        /// text is kept only when it differs from the name. type is kept only for items other than
        /// SELECTION.
        /// </summary>
        private TrialLogItem GetLogItem(QuateVia.adaptation.TrialItem item)
        {
            TrialLogItem logItem = new TrialLogItem();
            logItem.name = item.name;
            if (item.RichText != item.name)
            {
                logItem.text = item.RichText;
            }

            logItem.image = item.Image;
            logItem.target = item.isTarget;

            if (item.itemType != QuateVia.adaptation.ItemType.SELECTION)
            {
                logItem.type = item.itemType.ToString();
            }

            return logItem;
        }

        public struct TrialLogItem
        {
            public bool target;
            public string name;
            public string text;
            public string image;
            public string type;
        }

    }
}
