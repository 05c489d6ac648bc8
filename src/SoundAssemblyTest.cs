/*
 * Test component that compares three ways of playing audio parts in sequence: clips pre-joined in
 * Start with gap arguments 0, 0.1 and 0.5; queuing through SoundEngine; and one AudioSource per
 * part started with a growing delay. Each play method first calls StopSounds, so only one path
 * sounds at a time. It needs an AudioSource on its own GameObject for the joined clips. OnDestroy
 * destroys the joined clips it created.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.sound;
using UnityEngine.UI;

public class SoundAssemblyTest : MonoBehaviour{
    public AudioClip[] audioParts;

    public GameObject audioSourcesHolder;
    private AudioClip[] joinedClips;
    private List<AudioSource> sources = new List<AudioSource>();

    // Use this for initialization
    void Start () {
        
        // merge audio clips with delays
        
        joinedClips = new AudioClip[3];
        joinedClips[0] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0f);
        print(joinedClips[0] +", samples: " + joinedClips[0].samples +", channels: " + joinedClips[0].channels + ", freq: "+joinedClips[0].frequency + ", length: "+ joinedClips[0].length);
        joinedClips[1] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0.1f);
        print(joinedClips[1] +", samples: " + joinedClips[1].samples +", channels: " + joinedClips[1].channels + ", freq: "+joinedClips[1].frequency + ", length: "+ joinedClips[1].length);
        joinedClips[2] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0.5f);
        print(joinedClips[2] +", samples: " + joinedClips[2].samples +", channels: " + joinedClips[2].channels + ", freq: "+joinedClips[2].frequency + ", length: "+ joinedClips[2].length);
        
        // Adds one AudioSource per part to the holder, in the same order as audioParts, for
        // PlayDelayed.
        for (int i = 0; i < audioParts.Length; i++)
        {
            AudioSource source = audioSourcesHolder.AddComponent<AudioSource>();
            source.clip = audioParts[i];

            sources.Add(source);
        }
	}

    /// <summary>
    /// Precondition: i must be 0, 1 or 2, the indexes of the three joined clips.
    /// </summary>
    public void PlayJoinedClip(int i) {
        StopSounds();

        AudioSource source = GetComponent<AudioSource>();
        source.clip = joinedClips[i];
        source.Play();
        print("Playing premade clip " + source.clip + " ..");
    }

    public void PlaySequentially(int delayInMs) {
        StopSounds();

        print("Queuing with delay "+ delayInMs +" ms..");

        // Converts milliseconds to seconds for the queue's gap; 250 ms becomes 0.25.
        SoundEngine.Instance.QueueSounds(new System.Collections.Generic.List<AudioClip>(this.audioParts), null, null, 0f, delayInMs / 1000f);
    }

    public void PlayDelayed(int delayInMs) {
        StopSounds();
        print("Delaying "+ sources.Count +" audio sources, delay "+delayInMs+" ms..");

        // Each start time is the sum of all earlier clip lengths plus one gap per earlier clip.
        // With clips of 0.4 s and 0.6 s and 100 ms, the starts are 0, 0.5 and 1.2 s.
        float delay = 0;
        float addedDelay = delayInMs/ 1000f;
        for (int i = 0; i < sources.Count; i++)
        {
            sources[i].PlayDelayed(delay);
            delay += addedDelay;
            delay += sources[i].clip.length;
        }
    }

    /// <summary>
    /// Stops all three playback paths: the local source, the SoundEngine and the per-part sources.
    /// </summary>
    private void StopSounds() {
        GetComponent<AudioSource>().Stop();
        SoundEngine.Instance.StopAllSounds(true);
        foreach (var source in sources) { 
            source.Stop();
        }
    }

    void OnDestroy() {
        foreach (var clip in joinedClips) {
            if (clip != null) {
                Destroy(clip);
            }
        }
        joinedClips = null;
    }
}
