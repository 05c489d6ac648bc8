/*
 * Makes the shop avatar react to the card selector: it looks toward a selected card and plays a
 * catch animation when a card is bought. Start caches the model's Animator and the animation
 * adjuster. OnEnable and OnDisable add and remove both handlers, so they run only while the
 * component is enabled.
 */
using QuateVia.avatar;
using UnityEngine;

public class ShopScreenAvatar : MonoBehaviour
{
    public ShowCardSelector cardSelector;
    private Animator animator;
    private AvatarAnimationAdjuster avatarAnims;

    /// <summary> Start is called before the first frame update. </summary>
    private void Start()
    {
        // Setup some things
        animator = transform.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
        avatarAnims = GetComponent<AvatarAnimationAdjuster>();
    }

    private void OnEnable()
    {
        cardSelector.CardBoughtListeners += CardBought;
        cardSelector.CardSelectedListeners += CardSelected;
    }

    private void OnDisable()
    {
        cardSelector.CardBoughtListeners -= CardBought;
        cardSelector.CardSelectedListeners -= CardSelected;
    }

    // When someone selects a card, look at it
    private void CardSelected(ShopCard card)
    {
        if(avatarAnims != null)
        {
            Vector3 cardPos = card.transform.position;
            // The look target sits right of the card by the adjuster's target x plus 1, and its
            // depth comes from the eye target.
            cardPos.x += avatarAnims.targetPosition.x + 1f;
            cardPos.z = avatarAnims.eyeTarget.position.z;
            avatarAnims.NextLookAtPosition = cardPos;
        }
    }

    private void CardBought(ShopCard card)
    {
        // Resetting first clears a CatchCard trigger still pending from an earlier purchase.
        animator.ResetTrigger("CatchCard");
        animator.SetTrigger("CatchCard");
    }
} // class ShopScreenAvatar
