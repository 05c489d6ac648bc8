/*
 * Lets the Escape key press a UI button: while enabled, it listens to the GInput escape event,
 * optionally plays the click sound, then invokes the button's onClick handlers.
 */
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ClickOnEsc : MonoBehaviour
{
    public Button button;

    [SerializeField]
    private bool playClickSound = true;

    private void Awake()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
    }

    private void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    /// <summary>
    /// Unsubscribing here stops a disabled or destroyed object from still receiving escape presses.
    /// </summary>
    private void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    private bool OnEscPressed()
    {
        Debug.Log("ClickOnEsc");
        if (playClickSound)
        {
            SoundEngine.Instance.PlayClickEffect();
        }
        button.onClick.Invoke();
        return true;
    }
}
