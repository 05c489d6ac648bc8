/*
 * Shows one logged trial in a reused tooltip: a try label, the target item and, for a wrong
 * answer, the given answer. A pointer is moved under whichever text was the selection, and colours
 * mark the answer as right or wrong.
 */
using UnityEngine;
using TMPro;
using QuateVia.Protobuf.Logging;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class ItemStatsTooltip : MonoBehaviour
    {
        public TextMeshProUGUI targetItem;
        public TextMeshProUGUI wrongAnswer;
        public TextMeshProUGUI tryNum;
        public Image selectionPointer;

        public Color correctSelectionColor = Color.green;
        public Color wrongSelectionColor = Color.red;
        public Color targetColor = Color.yellow;

        public void SetTrial(ProtoMiniLogTrial trial, int tryNumber)
        {
            // The label is the prefix plus the number, e.g. tryNumber 3 gives "T3".
            tryNum.text = "T" + tryNumber;
            targetItem.gameObject.SetActive(true);
            targetItem.text = trial.target;
            if (trial.answerWasCorrect)
            {

                // The tooltip object is reused, so the wrong-answer text from an earlier trial
                // must be hidden again here.
                wrongAnswer.gameObject.SetActive(false);

                selectionPointer.gameObject.SetActive(true);

                targetItem.color = correctSelectionColor;
                selectionPointer.color = correctSelectionColor;

                // With worldPositionStays false, the pointer keeps its local offset and so lands
                // at the same spot relative to whichever text it now belongs to.
                selectionPointer.transform.SetParent(targetItem.transform, false);
            }
            else
            {
                targetItem.color = targetColor;

                wrongAnswer.gameObject.SetActive(true);

                selectionPointer.gameObject.SetActive(true);

                // A null or empty answer is shown as "N/A".
                wrongAnswer.text = string.IsNullOrEmpty(trial.answer) ? "N/A" : trial.answer;

                wrongAnswer.color = wrongSelectionColor;

                selectionPointer.color = wrongSelectionColor;

                selectionPointer.transform.SetParent(wrongAnswer.transform, false);
            }
        }
    }

}
