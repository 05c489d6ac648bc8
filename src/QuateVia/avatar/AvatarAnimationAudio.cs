/*
 * Plays footstep sounds through SoundEngine when FootStepBegin is called; FootStep and FootStepEnd
 * do nothing here and are left virtual for subclasses. On a PlayerAvatar, Start moves the setup
 * onto the avatar's model instance by adding a configured copy of this component there, then
 * destroys itself. The static GiantMode switches every instance at once between cycled normal step
 * clips and a single giant step clip.
 */
using QuateVia.sound;
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace QuateVia.avatar
{
    public class AvatarAnimationAudio : MonoBehaviour
    {
        public static bool GiantMode { get; set; }

        public bool playFootSteps = true;
        [Range(0f, 1f)]
        public float footStepVolume = 1;
        [Range(0f, 1f)]
        public float giantFootStepVolume = 1;

        public AudioClip[] footStepAudio;
        public AudioClip giantStepAudio;
        private int footStepIndex = 0;

        private PlayingSound lastPlayedSound;

        public bool pitchVariation = false;

        private Animator avatarAnimator;
        private static int AVATAR_ANIMATION_SPEED_FLOAT_ID = Animator.StringToHash("Speed");

        void Start()
        {
            PlayerAvatar playerAvatar = GetComponent<PlayerAvatar>();
            if (playerAvatar != null)
            {
                // This overrides the one in the prefabs
                AvatarAnimationAudio avatarAudio = playerAvatar.ModelInstance.AddComponent<AvatarAnimationAudio>();
                // The clips are copied one by one into a new array, so the copy has its own array
                // and does not share this component's.
                avatarAudio.footStepAudio = new AudioClip[ this.footStepAudio.Length ];
                for (int i = 0; i < this.footStepAudio.Length; i++)
                {
                    avatarAudio.footStepAudio[i] = this.footStepAudio[i];
                }
                avatarAudio.giantStepAudio      = giantStepAudio;
                avatarAudio.playFootSteps       = playFootSteps;
                avatarAudio.footStepVolume      = footStepVolume;
                avatarAudio.giantFootStepVolume = giantFootStepVolume;
                avatarAudio.pitchVariation      = pitchVariation;

                Destroy(this);
            }

            avatarAnimator = GetComponentInChildren<Animator>();
        }

        public virtual void FootStep(int stepId)
        {
        }

        public virtual void FootStepEnd(int stepId)
        {
        }

        public virtual void FootStepBegin(int stepId)
        {
            if (playFootSteps && footStepAudio != null && footStepAudio.Length > 0)
            {   
                float pitch = (pitchVariation ? UnityEngine.Random.Range(0.9f, 1.1f) : 1f);

                if (!GiantMode)
                {
                    // A normal step is skipped while the previous one is still playing, so fast
                    // walk cycles do not stack sounds.
                    if (lastPlayedSound == null || !lastPlayedSound.isPlaying)
                    {
                        float volume = footStepVolume;
                        if (avatarAnimator != null)
                        {
                            // Volume follows the animator's Speed float, clamped to 0.4–1: a Speed
                            // of 0.2 gives 0.4 × footStepVolume, and a Speed of 3 gives the full
                            // footStepVolume.
                            volume = Mathf.Clamp(
                                avatarAnimator.GetFloat(AVATAR_ANIMATION_SPEED_FLOAT_ID), 0.4f, 1f) * footStepVolume;
                        }
                        lastPlayedSound = SoundEngine.Instance.Play(footStepAudio[footStepIndex], volume, pitch);
                        // Clips play in turn; with three clips the index runs 0, 1, 2, 0.
                        footStepIndex = (footStepIndex + 1) % footStepAudio.Length;
                    }
                }
                else
                {
                    float volume = footStepVolume;
                    if (avatarAnimator != null)
                    {
                        volume = Mathf.Clamp(
                            avatarAnimator.GetFloat(AVATAR_ANIMATION_SPEED_FLOAT_ID), 0.4f, 1f) * giantFootStepVolume;
                    }
                    // Giant steps always play, even over a sound that is still playing, with a
                    // further random 75–100% volume.
                    lastPlayedSound = SoundEngine.Instance.Play(giantStepAudio, volume * UnityEngine.Random.Range(0.75f,1.0f), pitch);
                }
            }
        }
    }
}
