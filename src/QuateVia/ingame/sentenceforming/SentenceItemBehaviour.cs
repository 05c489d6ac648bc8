/*
 * Reports the formed sentence and whether it was correct through the inherited item events.
 */
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceItemBehaviour : BaseItemBehaviour
    {
        internal void SentenceFormed(string formedSentence, bool correct)
        {
			itemEvents.InvokeTrialSelectedEvent(formedSentence, correct);
        }
    }
}
