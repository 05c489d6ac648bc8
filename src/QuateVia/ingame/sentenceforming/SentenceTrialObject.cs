/*
 * Exposes the selectable as a DraggableText; the cast throws if the selectable is any other type.
 */
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceTrialObject : UITrialObject
    {
        public DraggableText draggableText
        {
            get
            {
                return (DraggableText)selectable;
            }
        }
    }
}
