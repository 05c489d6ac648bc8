/*
 * Starts a CanvasGroupFade on a RectTransform's object, adding the CanvasGroup and fade components
 * through AddOrGetComponent when needed.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    /// <summary>
    /// Uses the builtin CanvasGroupFade 
    /// </summary>
    public static void UIFade(this RectTransform rectTransform, float fadeTime, float initialAlpha, float targetAlpha,
        float delay = 0f, UnityEngine.Events.UnityAction onCompleteCall = null, bool timeScaleIndependent = true)
    {
        CanvasGroup cg = rectTransform.gameObject.AddOrGetComponent<CanvasGroup>();

        CanvasGroupFade f = rectTransform.gameObject.AddOrGetComponent<CanvasGroupFade>();
        cg.alpha = initialAlpha;
        // The fade is disabled while it is configured and enabled afterwards, so its OnEnable
        // starts a new tween with these values. The completion listener is replaced only when one
        // is given.
        f.enabled = false;
        f.delay = delay;
        f.targetAlpha = targetAlpha;
        f.fadeTime = fadeTime;
        f.timeScaleIndependent = timeScaleIndependent;
        if (onCompleteCall != null)
        {
            f.onCompleteListener.RemoveAllListeners();
            f.onCompleteListener.AddListener(onCompleteCall);
        }
        f.enabled = true;
    }
}
