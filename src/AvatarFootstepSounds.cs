/*
 * Plays a footstep sound when a step begins. On a PlayerAvatar object it re-adds itself to the
 * avatar's model instance.
 */
using UnityEngine;
using QuateVia.ingame.digging;
using QuateVia.avatar;

public class AvatarFootstepSounds : MonoBehaviour
{

    [SerializeField]
    private DiggingGameSounds sounds;

    private void Start()
    {
        var playerAvatar = GetComponent<PlayerAvatar>();
        if (playerAvatar != null)
        {
            var afs = playerAvatar.ModelInstance.AddComponent<AvatarFootstepSounds>();
            afs.sounds = sounds;
            // The copy keeps the sounds reference, and destroying this one leaves a single
            // handler.
            Object.Destroy(this);
        }
    }

    public virtual void FootStepBegin(int stepId)
    {
        sounds.PlayFootstepSound(stepId);
    }

    public virtual void FootStep(int stepId)
    {
    }

    public virtual void FootStepEnd(int stepId)
    {
    }

}
