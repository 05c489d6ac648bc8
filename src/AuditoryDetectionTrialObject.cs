/*
 * A two-choice trial object for an auditory game. It plays its item's sound while showing an audio
 * icon and lightening the button, and it colours the button with activeColor when activated and
 * grey when deactivated. PlayInstruction is a coroutine. It sets a flag, queues the sound with a
 * handler that clears the flag, and yields every frame until that happens. It then hides the icon
 * and restores the saved button colour. Awake caches the ItemFadeOut that IsFading reads and hides
 * the icon. ResetTrialObject also stops any GUIFadeOut and puts its alpha back to 1.
 */
using QuateVia.sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AuditoryDetectionTrialObject : TrialObject
{
    public Color activeColor = Color.green;

    private bool playingInstruction;

    [SerializeField]
    private Image audioIcon;
    [SerializeField]
    private Button button;

    private ItemFadeOut fader;

    public bool IsPlayingInstruction
    {
        get
        {
            return playingInstruction;
        }
    }
    public bool IsFading
    {
        get
        {
            // True only while this object is active and an ItemFadeOut exists on it and is
            // enabled.
            return gameObject.activeSelf && fader != null && fader.enabled;
        }
    }

    public IEnumerator PlayInstruction(QuateVia.sound.BaseSoundEngine soundEngine, AudioClip instruction = null)
    {
        Color originalColor = button.targetGraphic.color;
        // Each RGB channel is raised by 0.2 and clamped to 1, and alpha is kept; for example (0.9,
        // 0.5, 0.1, 1) becomes (1, 0.7, 0.3, 1).
        button.targetGraphic.color = new Color(
            Mathf.Clamp(button.targetGraphic.color.r + 0.2f, 0, 1),
            Mathf.Clamp(button.targetGraphic.color.g + 0.2f, 0, 1),
            Mathf.Clamp(button.targetGraphic.color.b + 0.2f, 0, 1),
            button.targetGraphic.color.a);

        audioIcon.enabled = true;
        playingInstruction = true;
        // The sound engine calls this handler when the queued sound finishes. The wait loop below
        // only ends once it has run.
        SoundListener instructionFinishedHandler = delegate (QueuedSound sound)
        {
            playingInstruction = false; 
        };
        // With no explicit clip, the item's own ItemSounds are loaded and queued; otherwise only
        // the given clip is played.
        if (instruction == null)
        {
            soundEngine.LoadAndQueueSounds(this.Item.ItemSounds, instructionFinishedHandler);
        }
        else
        {
            soundEngine.QueueSound(instruction, instructionFinishedHandler, null);
        }

        while (playingInstruction)
        {
            yield return null;
        }
        audioIcon.enabled = false;

        button.targetGraphic.color = originalColor;
    }


    protected override void Awake()
    {
        fader = GetComponent<ItemFadeOut>();
        audioIcon.enabled = false;
    }

    public override void ResetTrialObject()
    {
        base.ResetTrialObject();

        GUIFadeOut gf = GetComponent<GUIFadeOut>();
        if (gf != null)
        {
            gf.enabled = false;
            gf.Alpha = 1;
        }
    }

    protected override void Activate()
    {
        base.Activate();
        this.button.targetGraphic.color = activeColor;
    }

    protected override void Deactivate()
    {
        this.button.targetGraphic.color = Color.grey;
        base.Deactivate();
    }
}
