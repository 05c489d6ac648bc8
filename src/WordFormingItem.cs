/*
 * Implements a letter block dragged with 2D physics. Mouse down turns off gravity, adds drag and
 * enables a SpringJoint2D, whose connected anchor FixedUpdate moves to the pointer each physics
 * step. Mouse up restores gravity and throws the block with its last step's motion. A short press
 * counts as a click, sending the block to the first free answer slot or back home; a longer drag
 * drops it into the answer slot containing its center. RevertToHomeSlot springs the block back to
 * its stored "oldx"/"oldy" position, and every handler does nothing while AllowInteraction is
 * false.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(SortingGroup))]
public class WordFormingItem : SpriteTrialObject
{
    /// <summary>
    /// Must be set before any mouse event or FixedUpdate, since all of them dereference
    /// baseWritingGame.
    /// </summary>
    internal BaseWritingGame Game
    {
        get { return baseWritingGame; }
        set {
            baseWritingGame = value;
        }
    }
    private BaseWritingGame baseWritingGame;
    private Vector3 startDragPoint;

    [Header("WordFormingItem")]
    public Rigidbody2D rb2D;
    public SpringJoint2D joint2D;
    public BoxCollider2D coll2D;

    private float defaultJointFreq;
    private bool isDragging;
    private Vector2 prevPosition;
    private SortingGroup sortingGroup;

    /// <summary>
    /// World-unit distance below which a press counts as a click; compared squared, 0.04 * 0.04 =
    /// 0.0016.
    /// </summary>
    protected float dragLimit = 0.04f;

    public int DefaultSortingOrder{
        get{ return _defaultSortingOrder; }
        set{
            _defaultSortingOrder = value;
            // Writes through to sortingGroup, so it needs Awake to have fetched it.
            sortingGroup.sortingOrder = value;
        }
    }

    const int TOPMOST_SORTING_ORDER = 10;
	const int BACKGROUND_SORTING_ORDER = -10;

    int _defaultSortingOrder = 0;
    Camera mainCam;

    WaitForSeconds revertWait = new WaitForSeconds(0.5f);

    protected override void Awake()
    {
        base.Awake();
        gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
        gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        IgnoreDisabledGreyout = true;
        sortingGroup = GetComponent<SortingGroup>();
        // Saved because dragging sets the frequency to 0; mouse up and RevertToHomeSlot restore
        // it.
        defaultJointFreq = joint2D.frequency;
		mainCam = Camera.main;
    }

    public void SendToFront(){
        sortingGroup.sortingOrder = TOPMOST_SORTING_ORDER;
    }

    public void RestoreSortingOrder(){
        sortingGroup.sortingOrder = this.DefaultSortingOrder;
    }

    public void SendToBack(){
        sortingGroup.sortingOrder = BACKGROUND_SORTING_ORDER;
    }

    void HandleMouseDown(MouseEvent e)
    {
        if (!baseWritingGame.AllowInteraction){
            return;
        }

        Transform t = this.gameObject.transform;

        startDragPoint = t.position;

        rb2D.gravityScale = 0;
        rb2D.drag = 10;

        joint2D.connectedAnchor = startDragPoint;
       
        joint2D.enabled = true;
        joint2D.frequency = 0;

        isDragging = true;
        prevPosition = rb2D.position;
        baseWritingGame.IgnoreBlockCollisions(this, true, true);
        SendToFront();
      
		// Anchoring at the grabbed point in local space lets the block hang from where it was
		// picked up rather than its pivot.
		joint2D.anchor = t.InverseTransformPoint(mainCam.MouseToWorldPoint());
    }
    
    void FixedUpdate()
    {
        if (!baseWritingGame.AllowInteraction){
            return;
        }

        if (isDragging)
        {
            Vector2 mousePosWorldCoord = mainCam.MouseToWorldPoint();
            joint2D.connectedAnchor = mousePosWorldCoord;
            
            // Refreshed every physics step so mouse up can turn the last step's movement into a
            // release velocity.
            prevPosition = rb2D.position;
            // move item to top layer if it has been moved from its original slot
            if(gameObject.layer != baseWritingGame.trialItemsLayer){
                bool isNewPosition = (transform.position - startDragPoint).sqrMagnitude >= dragLimit * dragLimit;
                if(isNewPosition){
                    object inSlotObject = gameObject.GetInternalData("inslot");
                    if(inSlotObject != null && inSlotObject.Equals(true)){
                        // A block pulled out of a slot past dragLimit moves to the trial items
                        // layer and disables the apply button.
                        gameObject.layer = baseWritingGame.trialItemsLayer;
                        baseWritingGame.IgnoreBlockCollisions(this, true, true);
                        baseWritingGame.applyButton.interactable = false;
                    }
                }
            }
        }
    }


    void HandleMouseUp(MouseEvent e)
    {
        if (!baseWritingGame.AllowInteraction){
            return;
        }
        Transform t = this.gameObject.transform;

        rb2D.gravityScale = 1;
        rb2D.drag = 0;
        isDragging = false;

        joint2D.enabled = false;
        joint2D.frequency = defaultJointFreq;

        joint2D.anchor = Vector2.zero;
        
        // The last step's displacement times 25 becomes the throw, e.g. 0.02 units gives 0.5 units
        // per second.
        rb2D.velocity = (rb2D.position - prevPosition) * 25;
        
        baseWritingGame.IgnoreBlockCollisions(this, false, false);

        RestoreSortingOrder();
        
        object inSlotObject = gameObject.GetInternalData("inslot");

        bool isClick = (t.position - startDragPoint).sqrMagnitude < dragLimit * dragLimit; // adjust sensitivity if necessary

        if(isClick){
            // A missing or false "inslot" flag means the block sits in the word bank.
            if(inSlotObject == null || inSlotObject.Equals(false)){
                int slotNumber = baseWritingGame.GetFreeAnswerSlot();
                // -1 means no free slot, so the block stays in the bank.
                if(slotNumber != -1){
                    // move item from word bank to the first free slot
                    baseWritingGame.MoveToAnswerSlot(this, slotNumber, true, true);
                }
            }else{
                // return to original slot
                StartCoroutine(RevertToHomeSlot(0f));
            }
        }
        else
        {
            if (inSlotObject != null && inSlotObject.Equals(true))
            {
                // A block dragged out of a slot frees it first, so it can land in another slot or
                // fall back to the bank.
                baseWritingGame.FreeSlot(this);

                baseWritingGame.lastChosenObject = null;
            }

            // move items inside answer word bank only
            Bounds sBounds = gameObject.GetComponent<Renderer>().bounds;
            // Loops over answer.Count but indexes answerSlots too, so answerSlots needs at least
            // as many entries.
            for (int i = 0; i < baseWritingGame.answer.Count; i++)
            {
                GameObject emptyBlock = baseWritingGame.answerSlots[i];
                Bounds bounds = emptyBlock.GetComponent<Renderer>().bounds;

                // if mouse release point is in the slot area
				if (sBounds.center.x > bounds.min.x)
					if (sBounds.center.x < bounds.max.x)
						if (sBounds.center.y > bounds.min.y)
							if (sBounds.center.y < bounds.max.y)
							{
                        // Edges are excluded: the block's center must lie strictly inside the
                        // slot's renderer bounds.
                        BaseTrialObject blockObject = baseWritingGame.answer[i];
                        bool baseTrialObjectExists = blockObject;
                        bool isObjectClickable = baseTrialObjectExists ? blockObject.gameObject.IsClickable() : true;

                        if (blockObject == null)
                        {
                            //if the slot is empty, move item there
						    baseWritingGame.MoveToAnswerSlot(this, i, true, true);
                        }
                        else if(isObjectClickable)
                        {
                            //if the slot is not empty and the existing object is not disabled, return it to home slot and put the new in the slot
                        	WordFormingItem wordItem = blockObject.GetComponent<WordFormingItem>();
							// A slot holding a non-clickable object is left alone and the dropped
							// block just falls.
							wordItem.StartCoroutine(wordItem.RevertToHomeSlot(0f));
							baseWritingGame.MoveToAnswerSlot(this, i, true, true);
						}

                        // Only the first slot containing the center is considered.
                        break;
                    }

            }
            
        }

        
    }

    /// <summary>
    /// A waitTime of 0 skips the initial delay.
    /// </summary>
    public IEnumerator RevertToHomeSlot(float waitTime)
    {
        if (waitTime > 0f)
            yield return new WaitForSeconds(waitTime);
        baseWritingGame.FreeSlot(this);
        
        RestoreSortingOrder();
        // Collider and gravity are off so the block glides through others while the spring pulls
        // it home.
        coll2D.enabled = false;
        rb2D.gravityScale = 0;


        //waiting to let the fixedupdate run beforehand, otherwise the snap back to previous position looks bad (bouncey springy thing)
        yield return null;
        // The unboxing casts need these values stored as doubles; any other boxed type would throw
        // InvalidCastException.
        double gotoX = (double)gameObject.GetInternalData("oldx");
        double gotoY = (double)gameObject.GetInternalData("oldy");

        //return item back to its original position
        joint2D.connectedAnchor = new Vector2((float)gotoX, (float)gotoY);
        joint2D.enabled = true;

        // Gives the spring half a second to pull the block home before physics resumes.
        yield return revertWait;
        coll2D.enabled = true;
        rb2D.gravityScale = 1;
        // Zeroing velocity stops the block from flying off when the joint is released.
        rb2D.velocity = Vector2.zero;
        joint2D.frequency = defaultJointFreq;
        
        joint2D.enabled = false;
        
        baseWritingGame.lastChosenObject = null;
    }

    public override void ResetTrialObject()
    {
        base.ResetTrialObject();
        // Reapplied after the base reset so the flag matches the value set in Awake.
        IgnoreDisabledGreyout = true;
    }
}
