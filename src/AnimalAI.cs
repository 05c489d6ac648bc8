/*
 * Moves an animal around a NavMesh and drives its Animator through a four-state machine held in
 * moveState. It starts in PlayingWithPlayer, walking up to the player and playing once close, and
 * only AnimationFinished moves it on to Moving; nothing here returns it to PlayingWithPlayer.
 * Moving roams between random NavMesh points and, after a stop with its timer run out, picks Idle
 * or Action at random. Idle and Action each hold one animation until actionTimer expires, then go
 * back to Moving.
 */
using UnityEngine;
using UnityEngine.AI;

public class AnimalAI : MonoBehaviour {

	private enum MoveState {
		Idle,
		Action,
		Moving,
		PlayingWithPlayer
	};

	public enum DogStates
	{
		IdleStand,
		SwitchPosition,
		Walk,
		Run,
		Jump,
		Play,
		Sit,
		BarkStand,
		BarkSit,
		IdleSit,
		PawSit
	};

	public Transform player;
	public Animator animator;
	public NavMeshAgent navMeshAgent;

	private int speedHash;
	private int idleHash;
	private int walkHash;
	private int runHash;
	private int locomotionHash;	 
	private int playHash;

	/// <summary>
	/// Hash of the animator state last cross-faded to; each state compares against it so CrossFade
	/// is issued only on a change, not every frame.
	/// </summary>
	private int currentState;

	private MoveState moveState;

	/// <summary>
	/// Counts down by Time.deltaTime every frame; each state reads it to decide when to move on.
	/// </summary>
	private float actionTimer;

	// Use this for initialization
	void Start () {
		speedHash = Animator.StringToHash ("Speed");
		locomotionHash = Animator.StringToHash ("Locomotion");
		idleHash = Animator.StringToHash ("A_idle");
		walkHash = Animator.StringToHash ("A_walk");
		runHash = Animator.StringToHash ("A_run");
		playHash = Animator.StringToHash ("A_play");

		moveState = MoveState.PlayingWithPlayer;
	}

	/// <summary>
	/// Picks a random direction from a unit-circle sample and a distance, then snaps that point to
	/// the nearest NavMesh position within the same distance.
	/// </summary>
	void UpdateMoveTarget() {
		Vector2 randomCircle = Vector2.zero;
		randomCircle = Random.insideUnitCircle;
		Vector3 newPos =  new Vector3(randomCircle.x, transform.position.y, randomCircle.y).normalized;
		// Integer Random.Range excludes the upper bound, so the distance is 5 to 9 units.
		float distance = Random.Range (5, 10);

		Vector3 desiredTargetPos = transform.position + newPos * distance;

		NavMeshHit hit;
		// If no NavMesh point lies within range, the agent keeps its current destination and stop
		// state.
		if (NavMesh.SamplePosition (desiredTargetPos, out hit, distance, NavMesh.AllAreas)) {
			navMeshAgent.SetDestination (hit.position);
			navMeshAgent.isStopped = false;
		}
	}
	
	// Update is called once per frame
	void Update () {

		actionTimer -= Time.deltaTime;

		switch(moveState) {
			case MoveState.PlayingWithPlayer:
				Vector3 to_player = player.position - transform.position;

				// While the play animation runs, this branch does nothing until AnimationFinished
				// changes the state.
				if(currentState != playHash) {

					if(navMeshAgent.velocity.sqrMagnitude > 0f) {
						UpdateMoveAnimation(navMeshAgent.velocity.magnitude);

					} else if(navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance) {

						if(!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude <= 0f) {

							// Within 1 unit (squared length at most 1), it faces the player and
							// plays for 5 seconds. Otherwise it walks to a point 0.8 units short
							// of the player; for example, a player 4 units away gives a stop 3.2
							// units along the line.
							if(to_player.sqrMagnitude <= 1f) {
								// look at player
								transform.LookAt(player);

								// switch to play
								animator.CrossFade (playHash, 0);
								currentState = playHash;
								animator.SetFloat (speedHash, 1f);
								actionTimer = 5;
							} else {
								// move towards player
								navMeshAgent.SetDestination(player.position - to_player.normalized * 0.8f);
								navMeshAgent.isStopped = false;
							}

						}
					}
				}

				break;

			case MoveState.Idle:
				if (currentState != idleHash) {
					Debug.Log ("start idling");
					animator.CrossFade (idleHash, 0);
					currentState = idleHash;
					animator.SetFloat (speedHash, 1f);
				}

				if (actionTimer <= 0f) {
					Debug.Log ("stop idling");
					moveState = MoveState.Moving;
					// Integer Random.Range(3, 6) gives 3, 4 or 5 seconds of roaming before the
					// next pause.
					actionTimer = Random.Range (3, 6);
				}
				break;
			
			case MoveState.Action:
				if(currentState != playHash) {
					Debug.Log ("start playing");
					animator.CrossFade (playHash, 0);
					currentState = playHash;
					animator.SetFloat (speedHash, 1f);
				}

				if (actionTimer <= 0f) {
					Debug.Log ("stop playing");
					moveState = MoveState.Moving;
					actionTimer = Random.Range (3, 6);
				}
				break;

			case MoveState.Moving:

				float speed = navMeshAgent.velocity.magnitude;
				UpdateMoveAnimation (speed);

				// New targets or pauses are chosen only once the agent has arrived and stopped.
				if(navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance) {

					if (!navMeshAgent.hasPath || speed <= 0f) {

						if (currentState == locomotionHash || currentState == walkHash || currentState == runHash) {
							// Random.Range(0, 2) with ints yields 0 or 1, so the cast picks Idle
							// or Action, never the other two states. The pause then lasts 2 to 5
							// seconds; before the timer expires, it keeps picking new targets.
							if(actionTimer <= 0f) {
								
								// do random idle or action
								moveState = (MoveState) (Random.Range (0, 2));
								actionTimer = Random.Range (2f, 5f);
							} else {
								UpdateMoveTarget ();
							}
						} else {
							UpdateMoveTarget ();
						}
						
					}
				}

				break;

		}

	}

	/// <summary>
	/// A speed of zero or less changes nothing. Otherwise the Speed parameter is the ratio to the
	/// agent's maximum speed; for example, velocity 1.5 with agent speed 3 gives 0.5.
	/// </summary>
	void UpdateMoveAnimation(float speed) {
		if(speed > 0) {

			if(currentState != locomotionHash) {
				animator.CrossFade (locomotionHash, 0.1f);
				currentState = locomotionHash;
			}

			animator.SetFloat (speedHash, speed / navMeshAgent.speed);
		}
	}

	/// <summary>
	/// Only acts in PlayingWithPlayer. Once the 5-second timer has run out, it starts roaming for 3
	/// to 5 seconds; before that, it restarts the play clip from its beginning.
	/// </summary>
	public void AnimationFinished() {
		if (moveState == MoveState.PlayingWithPlayer) {
			if(actionTimer <= 0) {
				moveState = MoveState.Moving;
				actionTimer = Random.Range (3, 6);
			} else {
				animator.Play(playHash, -1, 0);
			}
		}
	}
}
