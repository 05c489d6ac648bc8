/*
 * Groups a level's audio for item clicks, wrong and correct picks, and victory.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelSounds
{
    public AudioClip itemClickedSound;
    public SoundSet wrongItemSound;
    public AudioClip correctItemSound;
    public AudioClip correctOnFirstSound;
    public AudioClip victoryMusic;
}
