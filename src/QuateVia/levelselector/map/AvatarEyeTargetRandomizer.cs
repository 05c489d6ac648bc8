/*
 * Makes the map avatar's eyes stare at a randomly chosen level pawn for 2 to 6 seconds at a time.
 * The loop runs without end from Start.
 */
using UnityEngine;
using System;
using System.Collections;
using QuateVia.avatar;

namespace QuateVia.levelselector.map
{	
	public class AvatarEyeTargetRandomizer : MonoBehaviour
	{
        private const float MIN_STARE_DURATION = 2;
        private const float MAX_STARE_DURATION = 6;

        [SerializeField]
        private MapLevelCreator levelCreator;
        [SerializeField]
        private EyeFollower avatarEyeFollower;
		
		void Start()
		{
			StartCoroutine(RandomizeStare());
		}
		
		IEnumerator RandomizeStare()
		{
			yield return new WaitForSeconds(RandRange.RandFloat(MIN_STARE_DURATION, MAX_STARE_DURATION));
			var pawns = levelCreator.LastLevel.levels.Pawns;
			// Indexing the list needs at least one pawn in the last level.
			var nextStareTarget = pawns[RandRange.RandInt(0, pawns.Count)].transform;
            avatarEyeFollower.lookAt = nextStareTarget;
            // The next stare is started as a new coroutine, which keeps the loop going.
            StartCoroutine(RandomizeStare());
		}
    }
}
