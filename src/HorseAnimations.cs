/*
 * Whenever the Animation component is idle, queues a random clip from animationsToPlay. Half the
 * time every eat clip is queued first, in order.
 */
using UnityEngine;

public class HorseAnimations : MonoBehaviour
{
    public string [] animationsToPlay;
    public string [] eatAnimations;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (!GetComponent<Animation>().isPlaying)
        {
            // Random.Range with ints excludes the upper bound, so this picks 0 or 1 evenly.
            if(eatAnimations!=null && eatAnimations.Length>0 && Random.Range(0, 2) == 0)
            {
                foreach(string anim in eatAnimations)
                {
                    GetComponent<Animation>().PlayQueued(anim);
                }
            }
            GetComponent<Animation>().PlayQueued(animationsToPlay[Random.Range(0, animationsToPlay.Length)]);
        }
	}
}
