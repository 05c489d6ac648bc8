/*
 * Handles activation of a quest's intro object: it shows the text for the active quest's current
 * phase and, when that conversation ends, moves the quest on. Starting the quest sends it to
 * InProgress, or straight toward the lock when it has no keys. A fetch quest is turned in here
 * once its keys are collected.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class QuestIntroObject : QuestObject
    {
        /// <summary>
        /// When set, OnConversationDone deactivates the object after the opening conversation.
        /// </summary>
        public bool hideAfterStarted = false;

        public override void OnActivate()
        {
            // A completed object is looked up by QuestID in the asset map rather than through
            // ActiveQuest, because SanityCheck refuses completed objects.
            if (QuestCompleted)
            {
                var state = AdventureState.Instance.QuestState;
                if (state.questAssets != null)
                {
                    var q = state.questAssets.GetQuestAsset(QuestID);
                    if(q != null)
                        DisplayQuestText(q.GetCompletionTextIntro(), null, gameObject, null); 
                }
                return;
            }

            if (!SanityCheck())
                return;

            switch (ActiveQuest.CurrentPhase)
            {
                case QuestState.QuestPhase.ReadyToStart:
                    DisplayQuestText(ActiveQuest.asset.GetIntroText(), null, gameObject, () => {
                        // A quest with no keys skips InProgress; for example, KeyCount 0 with
                        // lockMustBeVisited false sets NeedToOpenLock and ends the quest at once.
                        if (ActiveQuest.asset.KeyCount == 0)
                        {
                            if(ActiveQuest.asset.lockMustBeVisited)
                                ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
                            else
                            {
                                ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
                                AdventureState.Instance.QuestState.EndQuest(gameObject);
                            }
                        }
                        else
                            ActiveQuest.CurrentPhase = QuestState.QuestPhase.InProgress;
                        OnConversationDone();
                    } );
                    break;
                case QuestState.QuestPhase.InProgress:
                    // Revisiting mid-quest reopens the path after the text, without changing the
                    // phase.
                    DisplayQuestText(ActiveQuest.asset.GetIntroInProgressText(), null, gameObject, () => {
                        OpenPath();
                    } );
                    break;
                case QuestState.QuestPhase.ReadyToTurnIn:
                    DisplayQuestText(ActiveQuest.asset.GetIntroReadyToTurnInText(), null, gameObject, () => {
                        // Quest completed when the intro object is visited
                        if (ActiveQuest.asset.isFetchQuest)
                        {
                            // Only fetch quests advance here; for a non-fetch quest the text is
                            // shown and the phase stays as it is.
                            if(ActiveQuest.asset.lockMustBeVisited)
                                ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
                            else
                                AdventureState.Instance.QuestState.EndQuest(gameObject);
                        }
                    } );
                    break;
                case QuestState.QuestPhase.NeedToOpenLock:
                    // There is no callback, so this visit leaves the phase unchanged.
                    DisplayQuestText(ActiveQuest.asset.GetIntroNeedToOpenLockText(), null, gameObject); 
                    break;
            }
        }

        /// <summary>
        /// Opens the path after the opening conversation and hides the object when hideAfterStarted
        /// is set.
        /// </summary>
        private void OnConversationDone()
        {
            OpenPath();
            if (hideAfterStarted)
                gameObject.SetActive(false);
        }
    }
}
