/*
 * Animates awarding count of max stars: shows only the first max slots, resets them, waits half a
 * second, dissolves the unearned ones over three seconds, then plays each earned star's animation
 * half a second apart with a sound that rises in pitch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarsAnim : MonoBehaviour
{
    [SerializeField] private GameObject[] stars;
    [SerializeField] private AudioSource audioSource;

    public IEnumerator GiveStars(int count, int max)
    {
        for (var index = 0; index < stars.Length; index++)
        {
            var parent = stars[index].transform.parent;
            // Star slots at index max or higher have their parent hidden.
            parent.gameObject.SetActive(index < max);
        }

        for (int i = 0; i < max; i++)
        {
            var dissolve = stars[i].GetComponent<Dissolve>();
            dissolve.Reset();
            stars[i].transform.rotation = Quaternion.identity;
        }

        var wait = new WaitForSeconds(.5f);
        yield return wait;
        // E.g. count 1 and max 3 dissolve the stars at index 1 and 2.
        for (int i = count; i < max; i++)
        {
            var dissolve = stars[i].GetComponent<Dissolve>();
            dissolve.time = 3f;
            dissolve.dissolving = true;
        }

        for (int i = 0; i < count; i++)
        {
            // Stars past max are skipped, so a count above max is capped.
            if (i < max)
            {
                stars[i].GetComponentInParent<Animation>().Play();
                yield return wait;
                // Pitch rises 0.1 per star: 1.0, 1.1, 1.2.
                audioSource.pitch = 1 + i * .1f;
                audioSource.Play();
            }
        }
    }
}
