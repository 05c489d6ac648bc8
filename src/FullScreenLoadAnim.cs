/*
 * Drives a spinning loading image over a CanvasGroupFade. InitializeShowTimer resets state and
 * fades the image in after a delay, ShowFully shows it at once, and FadeOut fades it to
 * transparent. ShutDown hides it unless PreventShutting has been called since the last
 * AllowShutting or InitializeShowTimer. animDoneListener is invoked when the fader reports
 * completion and when a pause starts.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia;

/// <summary>
/// Spinning progress Gif Image Handled by FullscreenLoadSpinner
/// </summary>
public class FullScreenLoadAnim : MonoBehaviour
{
    [SerializeField]
    private CanvasGroupFade fader;

    [SerializeField]
    private Image image;

    public DefaultDelegate animDoneListener;

    private bool shuttingPrevented;

    private void Awake()
    {
        fader.onCompleteListener.AddListener(() => FadeFinished());
    }

    private void FadeFinished()
    {
        if (animDoneListener!=null)
        {
            animDoneListener.Invoke();
        }
    }

    private void OnEnable()
    {
        Game.Instance.PauseEvent += PauseListener;
    }

    private void OnDisable()
    {
        // Unsubscribes only while Game.Exited is false; after that, Game.Instance is not touched.
        if (!Game.Exited)
            Game.Instance.PauseEvent -= PauseListener;
    }

    private void PauseListener(bool value, PauseCause cause)
    {
        // Only the start of a pause counts as finished; resuming does nothing.
        if (value)
        {
            FadeFinished();
        }
    }

    public void FadeOut()
    {
        if (image)
            image.gameObject.SetActive(false);
        fader.targetAlpha = 0;
        fader.StartFadeout();
    }

    /// <summary>
    /// Initialize fade timer, and start initial timer that will start faintly showing the animation after that.
    /// </summary>
    /// <param name="delaytime">Time in seconds which the animation will start showing faintly</param>
    internal void InitializeShowTimer(float delaytime)
    {
        fader.StopFadeout();
        // Clears the previous caller's listener, so a new listener must be assigned after this
        // call.
        animDoneListener = null;
        AllowShutting();
        gameObject.SetActive(true);
        if (image)
            image.gameObject.SetActive(true);
        fader.SetAlpha(0);
        fader.delay = delaytime;
        fader.fadeTime = 0.5f;
        fader.targetAlpha = 1;
        fader.StartFadeout();
    }

    internal void ShowFully()
    {
        fader.SetAlpha(1);
        gameObject.SetActive(true);
        if (image)
            image.gameObject.SetActive(true);
        fader.StopFadeout();
    }

    internal void PreventShutting()
    {
        shuttingPrevented = true;
    }

    internal void ShutDown()
    {
        // The block lasts until AllowShutting or InitializeShowTimer clears it; while it holds,
        // the fade keeps running and the object stays active.
        if (!shuttingPrevented)
        {
            fader.StopFadeout();
            gameObject.SetActive(false);
        }
    }

    internal void AllowShutting()
    {
        shuttingPrevented = false;
    }

    protected virtual void Update()
    {
        // Unscaled time keeps the image spinning at 200 degrees per second even when
        // Time.timeScale is 0; the negative angle turns it clockwise.
        if (image)
            image.transform.Rotate(new Vector3(0, 0, -Time.unscaledDeltaTime * 200));
    }
}
