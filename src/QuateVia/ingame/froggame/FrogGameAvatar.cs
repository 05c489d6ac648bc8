/*
 * Plays a reaction on the PlayerAvatar's animator each time the item behaviour raises Answered. A
 * correct answer fires the Correct trigger and a wrong one fires Wrong, usually with the
 * small-reaction flag set.
 */
using System;
using UnityEngine;
using QuateVia.avatar;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.froggame {

    public class FrogGameAvatar : MonoBehaviour {

        private static readonly int CORRECT = Animator.StringToHash("Correct");
        private static readonly int WRONG = Animator.StringToHash("Wrong");
        private static readonly int SMALL = Animator.StringToHash("SmallReaction");

        private Animator animator;

        [SerializeField]
        private FrogGameItemBehaviour itemBehaviour;

        private void Start() {
            PlayerAvatar pa = GetComponent<PlayerAvatar>();
            animator = pa.GetAnimator();
            animator.SetBool(SMALL, true);
        }

        public void CharacterReaction(bool answerCorrect) {
            // The integer overload of Range excludes 4, so rand is between 0 and 3. The
            // small-reaction flag is therefore cleared about one time in four.
            int rand = UnityEngine.Random.Range(0, 4);
            animator.SetBool(SMALL, true);
	        if (rand == 0) {
		        animator.SetBool(SMALL, false);
	        }
	        int type = answerCorrect ? CORRECT : WRONG;
			// Clears any pending trigger of the same kind before setting it again.
			animator.ResetTrigger(type);
			animator.SetTrigger(type);
		}

	    private void OnEnable() {
			itemBehaviour.Answered += CharacterReaction;
		}

		private void OnDisable() {
			if (!Game.Exited) {
				itemBehaviour.Answered -= CharacterReaction;
			}
		}
	}
}
