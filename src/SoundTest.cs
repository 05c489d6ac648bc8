/*
 * Test behaviour that, each frame, picks one random character from a fixed string, looks up its
 * sound under sound/kirjainaanet and plays it if found.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.sound;
using UnityEngine;

public class SoundTest : MonoBehaviour {

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		var letters = "qwertyuiiopasdfghjklöäzxcvbnm";
        // Integer Random.Range excludes its maximum, so the index is always a valid position.
        var chr = letters.Substring(UnityEngine.Random.Range(0, letters.Length), 1);

        RandomSound sound = TrialItem.FindItemSound(chr, "sound/kirjainaanet");

        if (sound != null)
        {
            SoundEngine.Instance.LoadAndPlay(sound, 1f);
        }
    }
}
