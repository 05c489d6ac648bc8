/*
 * Drives a ladder-game character through short chains of tweened moves. The public coroutines
 * Climb, ClimbTop, Fall and MoveTo call MoveGhost, which stores a MoveType and starts a horizontal
 * move toward a ladder. Each move coroutine finishes by calling GhostMoveCompleted, which reads
 * the stored MoveType and State to start the next phase or return to IDLE. Callers wait by polling
 * GhostIdle once per frame, so State and currentMoveType are the state shared across the whole
 * chain.
 */
using System.Collections;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	public class Ghost : MonoBehaviour
	{
		public enum GhostState
		{
			IDLE,
			MOVING,
			CLIMBING,
			FALLING
		}
		
		public enum MoveType
		{
			NONE,
			CLIMB,
			FALL,
			CLIMB_TOP
		}
		
		/// <summary>
		/// While the effects are on, speed is multiplied by 1.5, so the default of 2 becomes 3
		/// units per second. Every tween duration below is a distance divided by this value.
		/// </summary>
		public float Speed
		{
			get
			{
				if (PlayAdhdEffects)
					return ghostMoveSpeed * 1.5f;
				return ghostMoveSpeed;
			}
		}

		public GhostState State
		{
			get { return _state; }
			private set { _state = value; }
		}

		public bool PlayAdhdEffects
		{
			get { return _playAdhdEffects; }
			set
			{
				// Only a real change has effects, so setting the same value twice does not restart
				// the animation or the sound.
				if (value != _playAdhdEffects)
				{
					_playAdhdEffects = value;
					var main = adhdParticles.main;
					if (value)
					{
						IsJumping = false;
						if (adhdAudioEffect != null)
							SoundEngine.Instance.Play(adhdAudioEffect, 1f, 1f);
						rootAnimation.Play(adhdAnimation.name);
						main.loop = true;
						adhdParticles.Play(false);
					}
					else
					{
						// Stopping, rewinding and sampling puts the pose back to the clip's first
						// frame, and the sprite tint is reset to white.
						rootAnimation.Stop(adhdAnimation.name);
						rootAnimation.Rewind(adhdAnimation.name);
						rootAnimation.Sample();
						GetComponentInChildren<SpriteRenderer>().color = Color.white;
						// With looping turned off, the particles are not cleared and end after
						// their current cycle.
						main.loop = false;
					}
				}
			}
		}

		public bool IsJumping
		{
			get { return _jumping; }
			set
			{
				// While the effects are playing, changes to the jumping flag are ignored.
				if (PlayAdhdEffects)
					return;
				if (_jumping != value)
				{
					_jumping = value;
					if (value)
					{
						rootAnimation.Play(jumpingAnimation.name);
					}
					else
					{
						// Clearing the flag does not stop the jump clip; it only sets the
						// component's wrap mode to Once.
						rootAnimation.wrapMode = WrapMode.Once;
					}
				}
			}
		}
		
		public IEnumerator PlayStunEffect()
		{
			if (stunnedAnimation != null)
			{
				stunnedParticles.Clear();
				stunnedParticles.Play();
				stunnedAnimation.Stop();
				stunnedAnimation.Rewind();
				stunnedAnimation.Play();
			}

			// The wait matches the 1.5-second eye spin, so a caller yielding on this coroutine
			// resumes only after the spin.
			eyes.Spin(1.5f);
			yield return new WaitForSeconds(1.5f);
		}
		
		public bool GhostIdle()
		{
			return State == GhostState.IDLE;
		}

		private bool _playAdhdEffects;

		private GhostState _state;

		private bool _jumping;

		[SerializeField]
		private float ghostMoveSpeed = 2f;
		
		private MoveType currentMoveType = MoveType.NONE;
		
		public LadderGame game;
		public GhostEyes eyes;

		public AudioClip fallingSound;
		
		[SerializeField]
		private AudioClip adhdAudioEffect;

		[SerializeField]
		private Animation rootAnimation;

		[SerializeField]
		private ParticleSystem adhdParticles;

		[SerializeField]
		private ParticleSystem stunnedParticles;
		[SerializeField]
		private Animation stunnedAnimation;

		[Header("Animations")]
		[SerializeField]
		private AnimationClip adhdAnimation;
		[SerializeField]
		private AnimationClip jumpingAnimation;

		protected internal IEnumerator Climb()
		{
			MoveGhost(game.ClickedItem.gameObject, MoveType.CLIMB);
			while (!GhostIdle())
				yield return null;
		}

		/// <summary>
		/// After a half-second pause, this keeps the effects on for the whole ascent, which can
		/// span several floors, and turns them off once the ghost is idle again.
		/// </summary>
		protected internal IEnumerator ClimbTop()
		{
			yield return new WaitForSeconds(0.5f);
			PlayAdhdEffects = true;
			MoveGhost(game.ClickedItem.gameObject, MoveType.CLIMB_TOP);
			while (!GhostIdle())
				yield return null;
			PlayAdhdEffects = false;
		}

		protected internal IEnumerator Fall()
		{
			MoveGhost(game.ClickedItem.gameObject, MoveType.FALL);
			while (!GhostIdle())
				yield return null;
		}

		private IEnumerator PlayGhostFalling()
		{
			if (State != GhostState.FALLING)
			{
				Debug.LogError("Unexpected ghost state: " + State);
				GhostMoveCompleted(transform);
				yield break;
			}
			// Each half of the hop covers this distance; at Speed 2 that is about 0.17 seconds up
			// and 0.17 seconds down.
			float climbingDistance = 0.33333334f;
			
			//make ghost "climb a little"
			var climbingTween = GoKitLite.instance
				.positionTo(transform, climbingDistance/Speed, transform.position + Vector3.up * climbingDistance)
				.setEaseFunction(GoKitLiteEasing.Quintic.EaseOut);
	
			while (GoKitLite.instance.isTweenActive(climbingTween.getId()))
				yield return null;
			
			var fallingTween = GoKitLite.instance
				.positionTo(transform, climbingDistance/Speed, transform.position + Vector3.down * climbingDistance)
				.setEaseFunction(GoKitLiteEasing.Quintic.EaseIn);
			
			// The falling sound is skipped when the trial feedback is set to repeat its sound
			// after a wrong answer.
			if (!this.game.trialBehaviour.feedback.repeatSoundAfterWrong)
				SoundEngine.Instance.Play(fallingSound, 1f, 1f);
			
			while (GoKitLite.instance.isTweenActive(fallingTween.getId()))
				yield return null;
			
			yield return StartCoroutine(PlayStunEffect());
			GhostMoveCompleted(transform);
		}

		public IEnumerator MoveTo(GameObject target)
		{
			MoveGhost(target, MoveType.NONE);
			while (!GhostIdle())
				yield return null;
		}

		private void MoveGhost(GameObject target, MoveType type)
		{
			// A move requested while another move is running is ignored, and the caller simply
			// waits for the current chain to finish.
			if (State != GhostState.IDLE)
				return;

			Vector3 ladderPosition;
			Floor floor = game.GetFloor(game.CurrentFloorId);
			if (!floor.IsLastFloor)
			{
				ladderPosition = game.FindClosestLadder(target.transform.position);
			}
			else
			{
				// On the last floor the ghost walks straight to the target's x and keeps its own
				// height and depth.
				ladderPosition = new Vector3(target.transform.position.x, transform.position.y, transform.position.z);
			}
			
			currentMoveType = type;
			StartCoroutine(PlayGhostHorizontalMoving(ladderPosition));
		}

		private void GhostMoveCompleted(Transform objTransform)
		{
			// Once the level has ended, no further phase starts and State is left unchanged.
			if (game.levelEnded)
				return;

			if (currentMoveType == MoveType.NONE)
			{
				State = GhostState.IDLE;
			}
			else if (currentMoveType == MoveType.CLIMB)
			{
				currentMoveType = MoveType.NONE;
				StartCoroutine(PlayGhostClimbing());
			}
			else if (currentMoveType == MoveType.FALL)
			{
				currentMoveType = MoveType.NONE;
				State = GhostState.FALLING;
				StartCoroutine(PlayGhostFalling());
			}
			else if (currentMoveType == MoveType.CLIMB_TOP)
			{
				// For CLIMB_TOP the phases alternate: a finished horizontal move starts a climb,
				// and a finished climb starts a move to the nearest ladder. This repeats until the
				// floor reached is the last one.
				if (State == GhostState.CLIMBING)
				{
					var floor = game.GetFloor(game.CurrentFloorId);
					if (floor == null)
					{
						Debug.LogError("Cannot find last floor: " + game.CurrentFloorId);
						currentMoveType = MoveType.NONE;
						State = GhostState.IDLE;
						return;
					}
					
					if (floor.IsLastFloor)
					{
						currentMoveType = MoveType.NONE;
						State = GhostState.IDLE;
					}
					else
					{
						Vector3 ladderPosition = game.FindClosestLadder(transform.position);
						StartCoroutine(PlayGhostHorizontalMoving(ladderPosition));
					}
				}
				else if (State == GhostState.MOVING)
				{
					StartCoroutine(PlayGhostClimbing());
				}
			}
		}

		private IEnumerator PlayGhostClimbing()
		{
			// The floor id is increased before the tween starts, so the floor lookup in
			// GhostMoveCompleted sees the floor being climbed to. Climbing 0.667 units at Speed 2
			// takes about 0.33 seconds.
			game.CurrentFloorId++;
			State = GhostState.CLIMBING;
			const float climbingDistance = 0.6666667f;
			var tween = GoKitLite.instance
				.positionTo(transform, climbingDistance/Speed, transform.position + Vector3.up * climbingDistance)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			
			int tweenId = tween.getId();
			
			while (GoKitLite.instance.isTweenActive(tweenId))
				yield return null;

			GhostMoveCompleted(transform);
		}

		private IEnumerator PlayGhostHorizontalMoving(Vector3 position)
		{
			State = GhostState.MOVING;
			
			float distance = Mathf.Abs(transform.position.x - position.x);
			// When the ghost is already at the ladder's x, the phase still ends through
			// GhostMoveCompleted, so a chained climb or fall still happens. Otherwise the duration
			// is distance over speed: 3 units at Speed 2 takes 1.5 seconds.
			if (distance <= Mathf.Epsilon)
			{
				GhostMoveCompleted(transform);
				yield break;
			}
			
			var tween = GoKitLite.instance
				.positionTo(transform, distance/Speed, position)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			
			int tweenId = tween.getId();
			
			while (GoKitLite.instance.isTweenActive(tweenId))
				yield return null;

			GhostMoveCompleted(transform);
		}
	}
}
