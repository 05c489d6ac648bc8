/*
 * Plays the digging minigame's one-shot and looping sounds through SoundEngine. The two
 * IEnumerator methods run only when started as coroutines; each starts a loop and stops it after
 * the requested duration.
 */
using System.Collections;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class DiggingGameSounds : MonoBehaviour
    {
        [SerializeField] private AudioClip shovelClong;
        [SerializeField] private AudioClip diamondFound;
        [SerializeField] private AudioClip[] digSounds;
        [SerializeField] private AudioClip[] footStepSounds;
        private int diggingSoundCounter;

        [SerializeField] private float digPitchMin = 0.5f;
        [SerializeField] private float digPitchMax = 1.2f;
        [SerializeField] private float digPitchChangeIntervalMin = 0.1f;
        [SerializeField] private float digPitchChangeIntervalMax = 0.3f;

        public void PlayDiamondFoundMusic()
        {
            SoundEngine.Instance.Play(diamondFound, volume: 0.75f);
        }

        public void PlayFootstepSound(int stepId)
        {
            // The modulo wraps stepId through the footstep clips, so step 5 with 3 clips plays
            // clip 2.
            var clip = footStepSounds[stepId % footStepSounds.Length];
            SoundEngine.Instance.Play(clip, volume: 0.5f);
        }

        public IEnumerator PlayDirtDiggingSound(float soundDuration)
        {
            // The counter advances on every call, so successive digs rotate through digSounds.
            PlayingSound diggingSound = SoundEngine.Instance.PlayLoop(digSounds[diggingSoundCounter++ % digSounds.Length], volume: 0.3f);
            float pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);

            float startingTime = Time.time;
            // The do-while yields before its first check, so the loop plays for at least one
            // frame. Pitch is re-rolled at random intervals while it plays.
            do
            {
                
                yield return null;
                pitchChangeTimer -= Time.deltaTime;
                if (pitchChangeTimer <= 0)
                {
                    diggingSound.pitch = Random.Range(digPitchMin, digPitchMax);
                    pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);
                }
            } while (Time.time - startingTime < soundDuration);
            // The loop is stopped here; without this call it would keep playing after the
            // coroutine ends.
            diggingSound.Stop();
        }

        public void PlayClankSound()
        {
            SoundEngine.Instance.Play(shovelClong, volume: 0.25f, pitch:1.2f);
        }

        public IEnumerator PlayRockDiggingSound(float soundDuration)
        {
            // Loops the same clang clip at the volume and pitch PlayClankSound uses, then stops it
            // after soundDuration seconds.
            PlayingSound rockDiggingSound = SoundEngine.Instance.PlayLoop(shovelClong, 0.25f, 1.2f);
            yield return new WaitForSeconds(soundDuration);
            rockDiggingSound.Stop();
        }
    }
}
