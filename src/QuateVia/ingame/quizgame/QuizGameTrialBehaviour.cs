using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    /// <summary>
    /// Finds a quiz answer by scanning the grid's children in order. It returns the first active
    /// UITrialObject whose item's isTarget equals target, or null if none matches.
    /// </summary>
    public class QuizGameTrialBehaviour : BaseTrialBehaviour
    {
        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            var gridTransform = ((QuizGame)baseModule).grid.transform as RectTransform;
            for (int i = 0; i < gridTransform.childCount; i++)
            {
                var item = gridTransform.GetChild(i) as RectTransform;
                if (!item.gameObject.activeSelf)
                {
                    continue;
                }
                var itemComp = item.GetComponent<UITrialObject>();
                // When getTargetAnswerRequiresClickable is set, buttons that are not interactable
                // are skipped as well.
                if (getTargetAnswerRequiresClickable)
                {
                    if (!itemComp.selectable.interactable)
                    {
                        continue;
                    }
                }
                if(itemComp.Item != null && itemComp.Item.isTarget == target)
                {
                    return itemComp;
                }
            }
            return null;
        }
    }
}
