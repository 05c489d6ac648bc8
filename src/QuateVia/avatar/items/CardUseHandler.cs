/*
 * Listens for inventory card changes and allows selecting only when a card is present, reports it
 * can be used, and belongs to the INVENTORY category.
 */
using QuateVia;
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class CardUseHandler : MonoBehaviour
    {
        public InventoryHandler inventory;
        
        private void Awake()
        {
            inventory.CardChangedListeners += HandleCardChanged;
        }

        private void HandleCardChanged(Card card)
        {
            bool cardCanBeUsed = false;

            if(card != null && card.CanUse())
            {
                cardCanBeUsed = card.Category == CardCategory.INVENTORY;
            }

            inventory.selectedCard.EnableSelecting = cardCanBeUsed;
        }
    }
}
