/*
 * Plays crowd reaction sounds on the AudioSource components attached to this object, and switches
 * the audio mixer between the "Intro" and "Default" snapshots. React takes a source from
 * GetAudioSource and stops it if it is busy. It then plays the next clip from oohs when correct is
 * true and from gasps otherwise, cycling through each array in order.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudienceReactions : MonoBehaviour {
    public AudioClip[] gasps;
    public AudioClip[] oohs;
    
    /// <summary>
    /// Index of the next clip in each array. GetClip wraps it back to 0, so clips play round-robin.
    /// </summary>
    int gaspCounter;
    int oohCounter;

    public AudioMixer mixer;

    AudioSource[] audioSources;
    void Awake()
    {
        audioSources = GetComponents<AudioSource>();
    }

    public void SwitchMixerSnapshot(bool introSnapshot)
    {
        if (introSnapshot)
        {
            // Intro switches instantly, while Default blends in over one second.
            mixer.FindSnapshot("Intro").TransitionTo(0f);
        }
        else
        {
            mixer.FindSnapshot("Default").TransitionTo(1f);
        }
    }

    public void React(bool correct)
    {
        var audio = GetAudioSource();
        if (audio.isPlaying)
        {
            audio.Stop();
        }

        audio.clip = GetClip(correct);
        audio.Play();
    }

    private AudioClip GetClip(bool correct)
    {
        if (correct)
        {
            // The counter is checked before indexing. With three clips it goes 0, 1, 2, then reads
            // 3, resets to 0 and plays the first clip again.
            if (oohCounter >= oohs.Length)
            {
                oohCounter = 0;
            }
            
            return oohs[oohCounter++];
        }
        else
        {
            if (gaspCounter >= gasps.Length)
            {
                gaspCounter = 0;
            }

            return gasps[gaspCounter++];
        }
    }

    internal AudioSource GetAudioSource()
    {
        AudioSource takenSource = null;
        // Returns the first idle source. If every source is playing, it returns the one furthest
        // into its clip (largest time) so that one gets cut off. The result is null when the
        // object has no AudioSource.
        foreach (var a in audioSources)
        {
            if (!a.isPlaying)
            {
                takenSource = a;
                break;
            }
            if (takenSource == null)
            {
                takenSource = a;
            }
            else
            {
                if (a.time > takenSource.time)
                {
                    takenSource = a;
                }
            }
        }
        return takenSource;
    }
}
