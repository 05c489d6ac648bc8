/*
 * Base Unity component for one object shown in a trial, carrying its item, text, sound and state.
 * Setting ItemState to a new value runs the matching Activate, Deactivate or Disable step. The
 * trial item lives on an ItemHolder component, and the sound clip is loaded on first use and
 * unloaded on deactivation.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class BaseTrialObject : MonoBehaviour
{
    public enum TrialItemState { ACTIVE, DISABLED, DEACTIVATED }

    [Tooltip("Set this to > 0 if you need to specify a certain radius for the highlight particles.")]
    public float particleRadiusOverride;
    [FormerlySerializedAs("tmpText")]
    public TMP_Text text;
    protected ItemHolder itemHolder;
    protected TrialItemState _itemState;
    protected AudioClip _soundClip;
    
    /// <summary>
    /// Looks up the ItemHolder once, adds one to the game object if none exists, and caches it.
    /// </summary>
    internal ItemHolder ItemHolder
    {
        get
        {
            if ( itemHolder == null )
            {
                itemHolder = gameObject.GetComponent<ItemHolder>();
                if ( itemHolder == null )
                {
                    itemHolder = gameObject.AddComponent<ItemHolder>();
                }
            }
            return itemHolder;
        }
    }

    public virtual TrialItemState ItemState
    {
        get { return _itemState; }
        set
        {
            // Assigning the current state again is ignored, so each transition step runs only on a
            // real change.
            if ( _itemState != value )
            {
                _itemState = value;
                switch ( value )
                {
                    case TrialItemState.ACTIVE:
                        Activate();
                        break;
                    case TrialItemState.DEACTIVATED:
                        Deactivate();
                        break;
                    case TrialItemState.DISABLED:
                        Disable();
                        break;
                }
            }
        }
    }
    
    public AudioClip SoundClip
    {
        get
        {
            // Loading is tried again on each access while the clip is still null; a failure logs
            // the item name and the exception and returns null.
            if ( _soundClip == null )
            {
                try
                {
                    _soundClip = BaseSoundEngine.LoadClip( Item.FirstItemSound );
                }
                catch ( System.Exception e )
                {
                    Debug.LogError( "No sound found for item " + Item.name );
                    Debug.LogException( e );
                }
            }

            return _soundClip;
        }
    }

    public virtual TrialItem Item 
    {
        get { return this.ItemHolder.item; }
        set { this.ItemHolder.item = value; }
    }

    public abstract bool TextEnabled { get; set; }

    protected abstract void Activate();
    protected abstract void Disable();

    protected virtual void Deactivate()
    {
        // Releases the loaded clip and clears the cache so the next SoundClip access loads it
        // again.
        if ( _soundClip != null )
        {
            Resources.UnloadAsset( _soundClip );
            _soundClip = null;
        }

        gameObject.SetActive( false );
    }

    /// <summary>
    /// True when the object has an ItemFadeOut component for Fade.
    /// </summary>
    public bool IsFadeSupported()
    {
        return GetComponent<ItemFadeOut>() != null;
    }

    /// <summary>
    /// Fades the object out through its ItemFadeOut, in the time that trial items take to fade,
    /// and runs until the fade has ended.
    /// </summary>
    public IEnumerator Fade( float time = 0.6f )
    {
        // Needs an ItemFadeOut component, which IsFadeSupported checks for; the loop yields one
        // frame at a time until that component's enabled flag turns false.
        ItemFadeOut fadeOut = GetComponent<ItemFadeOut>();
        fadeOut.Fade( time );
        while ( fadeOut.enabled )
        {
            yield return null;
        }
    }

    public virtual void ResetTrialObject()
    {
        // Any pending delayed reset is stopped first so it cannot act on the object after this
        // reset.
        DelayedTrialItemResetter delayedTrialItemResetter = GetComponent<DelayedTrialItemResetter>();
        if ( delayedTrialItemResetter != null )
        {
            delayedTrialItemResetter.StopDelayedReset();
        }
        ItemState = TrialItemState.DEACTIVATED;
    }
}
