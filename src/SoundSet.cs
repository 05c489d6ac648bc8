/*
 * Asset holding clips; GetRandomClip returns one chosen uniformly, or null when the array is null
 * or empty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "soundset")]
public class SoundSet : ScriptableObject
{
    public AudioClip[] sounds;

    public AudioClip GetRandomClip()
    {
        if (sounds == null || sounds.Length <= 0)
        {
            return null;
        }
        return sounds[Random.Range(0, sounds.Length)];
    }
}
