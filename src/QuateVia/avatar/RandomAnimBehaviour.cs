using UnityEngine;

namespace QuateVia.avatar {
	/// <summary>
	/// Random anim behaviour.
	/// </summary>
	public class RandomAnimBehaviour : StateMachineBehaviour
	{
		[SerializeField] private string paramName;
		/// <summary>
		/// Random.Range with ints excludes the upper bound, so values run from 0 to randomCount -
		/// 1.
		/// </summary>
		[SerializeField] private int randomCount;
		[SerializeField] private bool preventSameAnimationRepeat;

		[SerializeField, Tooltip("Name of the animator state to which this behaviour is attached to")]
		private string stateName;

		private int paramHash;
		private int previousValue;
		private int stateHash;


		private void Awake()
		{
			paramHash = Animator.StringToHash(paramName);
			// Compared against shortNameHash, so stateName must be the bare state name without the
			// layer path.
			stateHash = Animator.StringToHash(stateName);
			previousValue = -1;
		}

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
            // Runs only for the named state, so entering any other state keeps the parameter
            // unchanged.
            if ( stateHash != stateInfo.shortNameHash )
                return;

			int value = 0;

            // Prevent infinite loop by limiting iterations in the case of a random selection comparison issue
            int iterations = 0;
			// With randomCount of 1 every pick repeats, so the ten-iteration cap ends the loop and
			// the repeat is accepted.
			while ( true )
			{
				value = Random.Range(0, randomCount);

				if ( !preventSameAnimationRepeat )
					break;

				// If value is not the same as last time, break out of the while-loop
				if ( value != previousValue )
					break;

				// Iteration limit reached, break out of the while-loop
				if ( ++iterations >= 10 )
					break;
			}

			animator.SetInteger(paramHash, value);
			previousValue = value;
		}
	}
}
