/*
 * Forwards item events to itemEvents: a click reports the sender's BaseTrialObject as selected,
 * and a formed word reports its slot string and correctness.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame
{
	public class WordFormingItemBehaviour : BaseItemBehaviour
	{
		internal override void ItemClicked(game.BaseEvent e)
        {
		    BaseTrialObject bto = e.sender.GetComponent<BaseTrialObject>();
			itemEvents.InvokeItemSelectedEvent(bto);
		}

        internal void WordFormed(string slotString, bool correct)
		{
			//report the entire word
			itemEvents.InvokeTrialSelectedEvent(slotString, correct);			
		}
	}
}
