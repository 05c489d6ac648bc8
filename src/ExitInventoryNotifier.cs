/*
 * Raises ClickedListeners when the exit button is clicked or Escape is pressed, but only while the
 * inventory GameObject is active. Card events switch the exit button's interactable state, and
 * Update turns the button's ExitModule off while the inventory is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitInventoryNotifier : MonoBehaviour
{   
    public delegate void ClickedHandler();

    public event ClickedHandler ClickedListeners;
    public Button exitButton;
    private bool isInventoryActive;
    public BaseInventory inventory;

    public bool IsInventoryLoaded
    {
        get
        {
            return inventory.gameObject.activeSelf;
        }
    }

    void Awake()
    {
        inventory.CardActivatedListeners += HandleCardActivation;
        inventory.CardChangedListeners += HandleCardChanging;
    }

    void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    void HandleCardChanging(Card card)
    {
        exitButton.interactable = true;
    }

    void HandleCardActivation(Card card)
    {
        // Only inventory-category cards disable the button; any card change turns it back on.
        if (card.Category == CardCategory.INVENTORY)
        {
            exitButton.interactable = false;
        }
    }

    /// <summary>
    /// Returns whether the Escape press was acted on.
    /// </summary>
    bool OnEscPressed()
    {
        if (IsInventoryLoaded)
        {
            NotifyExit();
            return true;
        }
        return false;
    }

    void Update()
    {
        // The cached flag means the ExitModule lookup and toggle happen only when the inventory's
        // active state flips.
        if (isInventoryActive != IsInventoryLoaded)
        {
            isInventoryActive = IsInventoryLoaded;
            exitButton.GetComponent<ExitModule>().enabled = !isInventoryActive;
        }
    }

    void NotifyExit()
    {
        if (ClickedListeners != null)
        {
            ClickedListeners();
        }
    }

    ///<summary>
    /// This method needs to be public, because UnityEvent doesn't work with inheritance
    /// </summary>
    public void OnClick()
    {
        if (IsInventoryLoaded)
        {
            NotifyExit();
        }
    }
}
