/*
 * Tweens a CanvasGroup's alpha to targetAlpha after a delay with linear easing. The fade starts
 * whenever the component is enabled and stops when it is disabled. StartFadeout saves the alpha it
 * began from, and StopFadeout puts that alpha back and stops the tween by its stored id. With
 * automatic set, it also follows the game's pause event, halting the fade on pause and restarting
 * it from the current alpha on resume. When the tween completes it invokes onCompleteListener.
 */
using System;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent (typeof (CanvasGroup))]
public class CanvasGroupFade : MonoBehaviour
{
    private int tweenID;

    public CanvasGroup canvasGroup;

    public bool automatic = true;

    public float delay = 2f;
    public float fadeTime = 1f;
    public bool timeScaleIndependent = true;
    private float alpha;
    
    private Action<Transform> tweenComplete;

    public UnityEvent onCompleteListener;

    void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // The handler is built once here, so every tween reuses the same delegate.
        this.tweenComplete =
            (trans) =>
            {
                if (this.onCompleteListener != null)
                {
                    this.onCompleteListener.Invoke();
                }
            };
    }

    private void PauseListener(bool value, QuateVia.PauseCause cause)
    {
        if (automatic)
        {
            if (value)
            {
                this.StopFadeout();
            }
            else
            {
                this.StartFadeout();
            }
        }
    }

    void OnEnable()
    {
        if (automatic)
        {
            QuateVia.Game.Instance.PauseEvent += PauseListener;
        }

        StartFadeout();
    }

    void OnDisable()
    {
        if (automatic)
        {
            if (!QuateVia.Game.Exited)
            {
                QuateVia.Game.Instance.PauseEvent -= this.PauseListener;
            }
        }
        
        StopFadeout();
    }

    /// <summary>
    /// SetAlpha also updates the saved value, so a later stop restores this alpha rather than the
    /// one the last fade began from.
    /// </summary>
    public void SetAlpha(float value)
    {
        canvasGroup.alpha = value;
        alpha = value;
    }

    public void StartFadeout()
    {
        // The starting alpha is saved so that StopFadeout, or a pause, can put the group back to
        // its pre-fade alpha.
        alpha = this.canvasGroup.alpha;
        const string name = "alpha";

        var tweenProperty = new FloatTweenProperty(this.canvasGroup, name, targetAlpha, false );

        var tween =  GoKitLite.instance.propertyTween( tweenProperty, this.fadeTime )
            .setDelay(delay)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
            .setCompletionHandler(this.tweenComplete);

        if ( this.timeScaleIndependent )
        {
            tween.setTimeScaleIndependent();
        }

        this.tweenID = tween.getId();
	}

    public float targetAlpha;

    public void StopFadeout()
    {
        if (!QuateVia.Game.Exited)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }

            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(tweenID, false);
            }
        }
    }
}
