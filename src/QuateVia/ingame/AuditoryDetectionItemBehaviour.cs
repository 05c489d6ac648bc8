/*
 * Item behaviour for the auditory game. GetVisibleAnswers reports the rich text of both current
 * items, putting the target in the correct list and the other item in the wrong list. Before a
 * correct or wrong click is passed on to the base handling, it asks the
 * AuditoryDetectionAdaptation for its adaptation parameters for the current trialResult. It logs
 * them as an AdaptationParams event only when full logging is on and the parameters are not null.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame
{
    public class AuditoryDetectionItemBehaviour : BaseItemBehaviour
    {

        AuditoryDetection module;


        void Start()
        {
            // module is set in Start from baseModule, so GetVisibleAnswers relies on Start having
            // run.
            module = baseModule as AuditoryDetection;

        }

        public override void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems)
        {
            QuateVia.adaptation.TrialItem[] items = { module.item1.Item, module.item2.Item };

            foreach (QuateVia.adaptation.TrialItem item in items)
            {
                if (item.isTarget)
                {
                    correctItems.Add(item.RichText);
                }
                else
                {
                    wrongItems.Add(item.RichText);
                }
            }
        }

        internal protected override void CorrectItemClicked(GameObject gameItem)
        {
            // Logging happens before the base handler runs, so it sees trialResult as it stood
            // before this click was handled.
            LogTrialResultParams();

            base.CorrectItemClicked(gameItem);
        }

        internal protected override void WrongItemClicked(GameObject gameItem)
        {
            LogTrialResultParams();

            base.WrongItemClicked(gameItem);
        }

        private void LogTrialResultParams()
        {
            var logParams = ((AuditoryDetectionAdaptation)baseModule.adaptation).GetTrialAdaptationParams(baseModule.trialResult);
            if (QuateVia.game.GameSettings.logging.fullLogs && logParams != null)
            {
                QuateVia.game.Logging.GameLogger.instance.LogTrialEvent(QuateVia.game.Logging.GameLogEventType.AdaptationParams, logParams);
            }
        }
    }
}
