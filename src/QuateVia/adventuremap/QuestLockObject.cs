/*
 * Handles activation of a quest's lock object. It ends the active quest when the quest is waiting
 * on the lock, or when a non-fetch quest has all its keys; otherwise it shows the locked text.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class QuestLockObject : QuestObject
    {
        public override void OnActivate()
        {
            var state = AdventureState.Instance.QuestState;
            // A completed quest's text is looked up through the asset map, as in QuestIntroObject.
            if (QuestCompleted)
            {
                if (state.questAssets != null)
                {
                    var q = state.questAssets.GetQuestAsset(QuestID);
                    if (q != null)
                        DisplayQuestText(q.GetCompletionTextLock(), null, gameObject);
                }
                return;
            }

            if (!SanityCheck())
                return;

            if (ActiveQuest.CurrentPhase == QuestState.QuestPhase.NeedToOpenLock || (!ActiveQuest.asset.isFetchQuest && ActiveQuest.AreAllKeysCompleted()))
            {
                ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
                // If the quest has no completion texts, the lock's completion text is shown first
                // and EndQuest runs after it; otherwise EndQuest is called right away.
                if (ActiveQuest.asset.completionTexts == null || ActiveQuest.asset.completionTexts.Length <= 0)
                    DisplayQuestText(ActiveQuest.asset.GetCompletionTextLock(), null, gameObject, () =>
                        {
                            AdventureState.Instance.QuestState.EndQuest(gameObject);
                        }
                    );
                else
                    AdventureState.Instance.QuestState.EndQuest(gameObject);
            }
            else
                DisplayQuestText(ActiveQuest.asset.GetLockedText(), null, gameObject);
        }
    }
}
