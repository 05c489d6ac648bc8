/*
 * Acts as an answer slot that holds at most one WordFormingItem; clicking it asks the writing game
 * module to free that item while interaction is allowed. Setting AttachedBlock enables or disables
 * the component, and OnEnable and OnDisable switch the collider with it, so only occupied slots
 * receive clicks.
 */
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

[RequireComponent(typeof( Renderer ))]
public class Slot : MonoBehaviour
{
    //used to disable the collider search loop
    Collider2D _collider;
    
    //holds the currently attached answer slot item
    WordFormingItem attachedBlock;

    public WordFormingItem AttachedBlock
    {
        get{ return attachedBlock; }
        set
        {
            // Changing enabled fires OnEnable or OnDisable, which toggle the collider.
            attachedBlock = value;
            //disable this script when no item is attached
            this.enabled = (attachedBlock != null);
        }
    }

    BaseWritingGame gameModule;
    
    public bool ShowBackground
    {
        get{ return GetComponent<Renderer>().enabled; }
        set
        {
            GetComponent<Renderer>().enabled = value;
        }
    }
    
    void OnEnable()
    {
        // The null check covers OnEnable running before Start has fetched the collider.
        if (_collider != null)
            _collider.enabled = true;
    }

    void OnDisable()
    {
        if (_collider != null)
            _collider.enabled = false;
    }

    void Start()
    {
        gameModule = GameModule.FindModule<BaseWritingGame> ();
        gameObject.AddEventListener<MouseClickedEvent>(SlotClicked);
        _collider = GetComponent<Collider2D>();
        // Syncs the collider to the enabled state that was set before Start ran.
        _collider.enabled = this.enabled;
    }

    void SlotClicked(MouseEvent e)
    {
        if(gameModule.AllowInteraction){
            gameModule.FreeSlot(this.AttachedBlock);
        }
    }
}
