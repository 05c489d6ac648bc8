/*
 * Plays the clip set on this component through SoundEngine at its volume when Card.Use calls it
 * after a successful use.
 */
using QuateVia.avatar.items;
using QuateVia.sound;
using System;
using UnityEngine;

[RequireComponent(typeof(BaseCardBehaviour))]
public class CardActivationSound : MonoBehaviour
{
    [SerializeField]
    private AudioClip   activationSound;
    
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float       volume = 1.0f;

    public void PlayActivationSound()
    {
        if (this.activationSound != null)
        {
            var wearable = GetComponent<WearableItemCard>();
            // A wearable card plays the sound only if its WasEquippedOnUse is true.
            if (wearable == null || wearable.WasEquippedOnUse)
            {
                SoundEngine.Instance.Play(this.activationSound, this.volume);
            }
        }
    }
}
