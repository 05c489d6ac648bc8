/*
 * Plays an assigned clip through the shared SoundEngine when this object receives mouse click,
 * down, up, enter or exit events. Listeners are registered each time the component is enabled.
 * Each handler does nothing when its clip is unset, so any of the five sounds can be left empty.
 */
using UnityEngine;
using QuateVia.sound;
using QuateVia.game;

public class MouseEventSounds : MonoBehaviour
{
    public AudioClip mouseDownSound;
    public AudioClip mouseUpSound;
    public AudioClip mouseDownUpSound;
    public AudioClip mouseEnterSound;
    public AudioClip mouseExitSound;

    // Use this for initialization
    void OnEnable()
    {
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseDownUpEvent);
        gameObject.AddEventListener<MouseDownEvent>(HandleMouseDownEvent);
        gameObject.AddEventListener<MouseUpEvent>(HandleMouseUpEvent);

        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnterEvent);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExitEvent);
    }

    /// <summary>
    /// The event argument is not read; only whether the clip is assigned decides if a sound plays.
    /// </summary>
    private void HandleMouseDownUpEvent(MouseEvent e)
    {
        if (mouseDownUpSound != null)
        {
            SoundEngine.Instance.Play(mouseDownUpSound);
        }
    }

    private void HandleMouseDownEvent(MouseEvent e)
    {
        if (mouseDownSound != null)
        {
            SoundEngine.Instance.Play(mouseDownSound);
        }
    }

    private void HandleMouseUpEvent(MouseEvent e)
    {
        if (mouseUpSound != null)
        {
            SoundEngine.Instance.Play(mouseUpSound);
        }
    }
    private void HandleMouseEnterEvent(MouseEvent obj)
    {
        if (mouseEnterSound != null)
        {
            SoundEngine.Instance.Play(mouseEnterSound);
        }
    }

    private void HandleMouseExitEvent(MouseEvent obj)
    {
        if (mouseExitSound != null)
        {
            SoundEngine.Instance.Play(mouseExitSound);
        }
    }
}
