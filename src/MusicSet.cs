/*
 * Scene component that lists music clips for MusicEngine, which plays them through the AudioSource
 * it assigns to channel. StartPlaying picks a clip at random and resumes it from the sample
 * position saved under that clip's name. When resuming, it fades in over one second.
 */
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;

public class MusicSet : MonoBehaviour
{
    public AudioClip[] music;
    [Range(0, 1)]
    public float volume = 1;
    internal AudioSource channel;

    /// <summary>
    /// Shared by every MusicSet and kept across scenes, keyed by clip name; a name with no entry
    /// reads as position 0.
    /// </summary>
    private static Dictionary<string, int> musicProgress = new Dictionary<string, int>();

    internal int GetMusicProgress(string clipid)
    {
        int pos = 0;
        musicProgress.TryGetValue(clipid, out pos);
        return pos;
    }

    internal static void SetMusicProgress(string clipid, int position)
    {
        musicProgress[clipid] = position;
    }

    /// <summary>
    /// channel must already be assigned, as MusicEngine.SceneChanged does; an empty music array
    /// leaves it silent.
    /// </summary>
    internal void StartPlaying(MusicEngine engine)
    {
        if (music.Length == 0)
        {
            return;
        }

        int random = Random.Range(0, music.Length);
        channel.clip = music[random];
        channel.timeSamples = GetMusicProgress(channel.clip.name);
        if (channel.timeSamples > 0)
        {
            channel.volume = 0;
            StartCoroutine(MusicEngine.FadeRoutine(channel, 1f, volume, false));
        }
        else
        {
            channel.volume = volume;
        }

        channel.Play();
    }

    internal void StopPlaying()
    {
        if (channel != null)
        {
            channel.Stop();
        }
    }

}
