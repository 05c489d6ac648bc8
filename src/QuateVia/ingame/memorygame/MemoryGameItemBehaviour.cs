/*
 * Forwards a card click from its event to the memory game, which Start takes from baseModule.
 * Selection notification does nothing here.
 */
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;


namespace QuateVia.ingame.memorygame
{
    public class MemoryGameItemBehaviour : BaseItemBehaviour
    {
        private MemoryGame game;

        void Start()
        {
            game = baseModule as MemoryGame;
        }

        internal override void ItemClicked(BaseEvent e)
        {
            GameObject obj = e.sender;

            // The sender must carry a MemoryGameItemObject, which is passed on as the clicked
            // card.
            MemoryGameItemObject cardObj = obj.GetComponent<MemoryGameItemObject>();
            
            game.HandleCardClick(cardObj);
        }

        protected override void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
        { }
    }
}
