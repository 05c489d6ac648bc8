/*
 * Moves a flying pet after the avatar along a target point that circles around a point offset
 * above it. Simple mode steps toward the target in Update. Natural mode builds up a velocity in
 * FixedUpdate and adds it to the position. In both modes Update turns the pet toward its
 * horizontal movement and keeps it above a minimum height. The component disables itself when it
 * has no target. Nothing is saved.
 */
using System;
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.pets {
	public class FlyingPetBehaviour : BasePetBehaviour {
		public enum FlyingMode {
			Simple,
			Natural
		}
		
		private Transform target;
		private Vector3 prevPosition;

		[SerializeField]
		private float flySpeed = 1.0f;
		private Vector3 currentSpeed;

		[SerializeField]
		private float maxMoveDistance = 1.0f;
		[SerializeField]
		private float turningSpeed = 360.0f;

		[SerializeField]
		private Vector3 targetOffset = new Vector3(0.0f, 3f, 0.0f);
		/// <summary>
		/// Phases for the orbit. They start at random values so several pets do not move in step.
		/// </summary>
		private float orbitCounterX;
		private float orbitCounterY;
		[SerializeField]
		private float orbitRadius = 1.0f;
		
		[Space]
		
		[SerializeField]
		private FlyingMode flyingMode = FlyingMode.Natural;
		
		[SerializeField]
		private float maxAcceleration = 1.0f;
		
		private void Start() {
			prevPosition = this.transform.position;
			orbitCounterX = UnityEngine.Random.value;
			orbitCounterY = UnityEngine.Random.value;
		}

		public override void FollowAvatar() {
			if (AvatarNavigator.HasInstance) {
				target = AvatarNavigator.Instance.transform;
			}

			enabled = (target != null);
		}

		private Vector3 GetTargetPos() {
			Vector3 targetPos = target.position + targetOffset;
			// X and Z use different phases, which advance at 1.25 and 1 per second, so the target
			// traces a wandering loop of radius orbitRadius instead of a fixed circle.
			float moveX = Mathf.Cos(orbitCounterX) * orbitRadius;
			float moveY = Mathf.Sin(orbitCounterY) * orbitRadius;
			targetPos.x += moveX;
			targetPos.z += moveY;
			
			return targetPos;
		}

		private void FixedUpdate() {
			if ((target != null) && (flyingMode == FlyingMode.Natural)) {
				Vector3 currentPos = transform.position;
							
				Vector3 targetPos = GetTargetPos();

				Vector3 toTarget = targetPos - currentPos;
				Vector3 toTargetDir = toTarget.normalized;
				if (toTarget.sqrMagnitude > maxAcceleration * maxAcceleration) {
					toTarget = toTargetDir * maxAcceleration;
				}
				
				// Adds flySpeed toward the target on every physics step and caps the speed at
				// maxMoveDistance units per step. The pet overshoots and swings back, which gives
				// the natural motion.
				currentSpeed += toTargetDir * flySpeed;
				if (currentSpeed.sqrMagnitude > maxMoveDistance * maxMoveDistance) {
					currentSpeed = currentSpeed.normalized * maxMoveDistance;
				}

				transform.position = currentPos + currentSpeed;
			}
		}
		
		private void Update() {
			if (target == null) {
				enabled = false;
			} else {
				orbitCounterX += Time.deltaTime * 1.25f;
				orbitCounterY += Time.deltaTime;
				
				Vector3 currentPos = transform.position;
				
				if (flyingMode == FlyingMode.Simple) {
					Vector3 targetPos = GetTargetPos();

					Vector3 toTarget = targetPos - currentPos;
					
					// Clamps the step, so the pet moves at most maxMoveDistance times flySpeed
					// units per second and slows down when it is closer than maxMoveDistance.
					if (toTarget.sqrMagnitude > maxMoveDistance * maxMoveDistance) {
						toTarget = toTarget.normalized * maxMoveDistance;
					}
					
					currentPos += toTarget * flySpeed * Time.deltaTime;

					transform.position = currentPos;
				}
				
				Vector3 moveDelta = currentPos - prevPosition;
				if (moveDelta.sqrMagnitude > 0.0001f) {
					// Removes the vertical part so the pet only turns around the Y axis.
					Vector3 rotHelper = moveDelta - Vector3.Project(moveDelta, Vector3.up);
					
					// Turns by the angle to the movement direction, capped at turningSpeed degrees
					// per second. The sign comes from which side of the pet the movement lies on.
					float rot = Mathf.Min(turningSpeed * Time.deltaTime, Vector3.Angle(transform.forward, rotHelper)) *
						Mathf.Sign(Vector3.Dot(transform.right, rotHelper));
					if (rot * rot > 0.001f) {
						transform.localEulerAngles += new Vector3(0.0f, rot, 0.0f);
					}
				}
				
				// Minimum height is the avatar height plus half the vertical offset. With an
				// offset of 3, that is 1.5 above the avatar.
				float targetY = target.position.y + targetOffset.y * 0.5f;
				if (currentPos.y < targetY) {
					currentPos.y = targetY;
					transform.position = currentPos;
					if (currentSpeed.y < 0) {
						// Hitting the minimum height reverses downward speed at half strength, so
						// the pet bounces back up.
						currentSpeed.y *= -0.5f;
					}
				}
				
				prevPosition = currentPos;
			}
		}

		public override bool NeedsToSave() {
			return false;
		}

		public override byte[] SerializeBytes() {
			return null;
		}

		public override void DeserializeBytes(byte[] bytes) {
			
		}
	}
}
