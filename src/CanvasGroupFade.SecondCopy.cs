/*
 * Fades a CanvasGroup's alpha to targetAlpha with a delayed linear GoKitLite tween, started on
 * every enable and stopped on disable. StartFadeout saves the current alpha before tweening, and
 * StopFadeout writes that saved alpha back and then cancels the tween by its stored id. When
 * automatic, a game pause stops the fade and an unpause restarts it with the full delay. A
 * completed tween raises onCompleteListener.
 */
using System;
using QuateVia;
using UnityEngine;
using UnityEngine.Events;
using Prime31.GoKitLite;

/// <summary>
/// Controls CanvasGroup fadeout
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFade : MonoBehaviour
{
	public bool automatic = true;
	public float delay = 2;
	public float fadeTime = 1;
    public bool timeScaleIndependent = true;

    private int tweenID;

	public CanvasGroup canvasGroup;

	private float alpha;

    private Action<Transform> tweenComplete;

    /// <summary>
    /// The fade complete event
    /// </summary>
    public UnityEvent onCompleteListener;

    public float targetAlpha;
        
    private void Awake()
	{
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

        // Built once, so every tween started later shares this one completion handler.
        tweenComplete = trans =>
        {
            if (onCompleteListener != null)
            {
                onCompleteListener.Invoke();
            }
        };
	}

    private void PauseListener(bool value, PauseCause cause)
    {
        if (automatic)
        {
            if (value)
            {
                StopFadeout();
            }
            else
            {
                StartFadeout();
            }
        }
    }

    private void OnEnable()
	{
        if (automatic)
        { 
            Game.Instance.PauseEvent += PauseListener;
        }
		StartFadeout();
	}

	private void OnDisable()
	{
		if (automatic && !Game.Exited)
        {
            Game.Instance.PauseEvent -= PauseListener;
		}
		StopFadeout();
	}

	/// <summary>
    /// Set this to change the alpha
    /// </summary>
    public void SetAlpha(float value)
	{
		canvasGroup.alpha = value;
		// Keeps the saved alpha in step, so a later StopFadeout restores this value rather than an
		// older one.
		alpha = value;
	}
		

	/// <summary>
    /// Start the fadeout progress
    /// </summary>
    public void StartFadeout()
	{
        alpha = canvasGroup.alpha;

        FloatTweenProperty toTween = new FloatTweenProperty(canvasGroup, "alpha", targetAlpha, false);

        // With delay 2 and fadeTime 1, alpha holds for 2 seconds, then moves linearly to
        // targetAlpha and reaches it at 3 seconds.
        GoKitLite.Tween b = GoKitLite.instance.propertyTween(toTween, fadeTime)
            .setDelay(delay)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
            .setCompletionHandler(tweenComplete);

        if (timeScaleIndependent)
        { 
            b.setTimeScaleIndependent(); 
        }

        tweenID = b.getId();
	}

	public void StopFadeout()
    {
        if (Game.Exited)
        {
            return;
        }

        if (canvasGroup != null)
        {
            // Undoes a partial fade, so a restart after unpause begins again from the pre-fade
            // alpha.
            canvasGroup.alpha = alpha;
        }

        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(tweenID, false);
        }
	}
}
