/*
 * Gives inventories a shared tab set and two card events. Subclasses raise the events through
 * protected helpers, which do nothing when no listener is subscribed.
 */
using UnityEngine;

public abstract class BaseInventory : MonoBehaviour
{

    public enum InventoryTab {
        None = -1,
        Cards = 0,
        Wearables = 1,
        Pets = 2,
    }

    public delegate void CardHandler(Card card);
    public event CardHandler CardActivatedListeners;
    public event CardHandler CardChangedListeners;

    protected void OnCardActivated(Card card) {
        if (CardActivatedListeners != null) {
            CardActivatedListeners(card);
        }
    }

    protected void OnCardChanged(Card card) {
        if (CardChangedListeners != null) {
            CardChangedListeners(card);
        }
    }

    /// <summary>
    /// InventoryActivator writes this on every open, including when the inventory is already
    /// showing.
    /// </summary>
    public abstract InventoryTab CurrentTab { get; set; }
}
