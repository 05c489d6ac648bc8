using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// Runs onClick directly for user clicks, or walks the avatar within range and turns it to face
	/// the object first.
	/// </summary>
	public class MapObjectClickable : MonoBehaviour, 
		IPointerClickHandler,
		IPointerEnterHandler, IPointerExitHandler
	{
		public enum ActivationType : int
		{
			/// <summary>
			/// The avatar must navigate to this object.
			/// </summary>
			AvatarActivated,
			
			/// <summary>
			/// A user is allowed to click this object.
			/// </summary>
			UserClick
		}

		/// <summary>
		/// Does the avatar need to navigate to the object in order for click to happen?
		/// </summary>
		[Tooltip("Does the avatar need to navigate to the object in order for click to happen?")]
		public ActivationType clickActivationType;

		/// <summary>
		/// The max distance from clickable avatar can be for the click to happen
		/// </summary>
		[Tooltip("The max distance from clickable avatar can be for the click to happen")]
		public float avatarActivationRadius = 2f;
		
		[SerializeField]
		private bool applyNavigationOffset;
		
		[SerializeField]
		private Vector3 navigationOffset = Vector3.zero;
		
		[SerializeField]
		private bool avatarMustFaceObject = true;

		[SerializeField]
		private bool ObjectMustFaceAvatar = false;

        public UnityEvent onClick = new UnityEvent();
        
		[Space]
        public UnityEvent onPointerEnter = new UnityEvent();
        public UnityEvent onPointerExit = new UnityEvent();

		public bool CanClick()
		{
			if (onClick == null)
			{
				return false;
			}

			if (!this.enabled)
			{
				return false;
			}

			return true;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!CanClick() || Game.Paused)
			{
				return;
			}

			if (clickActivationType == ActivationType.UserClick)
			{
				onClick.Invoke();
			}
			else if (clickActivationType == ActivationType.AvatarActivated && AvatarNavigator.HasInstance)
			{
				AvatarNavigator avatarNav = AvatarNavigator.Instance;
				if (avatarNav == null)
				{
					Debug.LogWarning("Avatar navigator was not found in click handling?");
					return;
				}

				clickHandled = false;
				// A negative value marks the avatar agent radius as not fetched yet; it is read
				// once and cached.
				if(avatarAgentRadius < 0)
				{
					avatarAgentRadius = avatarNav.GetComponent<NavMeshAgent>().radius;
				}

				Vector3 navigatorPosition;
				if(applyNavigationOffset)
				{
					navigatorPosition = this.transform.position + navigationOffset;
				}
				else
				{
					navigatorPosition = this.transform.position;
				}

				Vector3 dist = avatarNav.transform.position - navigatorPosition;
				// Distances ignore height so a slope or raised object does not change reach.
				dist.y = 0f;

				if(!applyNavigationOffset)
				{
					// Without an offset the target is moved 1 unit toward the avatar along the
					// ground, so the agent aims short of the object's centre.
					navigatorPosition = navigatorPosition + dist.normalized * 1f; // move the target "closer" by 1 unit
				}

				if(dist.magnitude <= avatarActivationRadius)
				{
                    // close enough..
                    AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
                    // Already in range but still moving: nothing happens on this click.
                    if (!locomotion.IsMoving)
                    {
                        // Wait for avatar to turn to face the object (even when already
                        // within activation distance..)
                        StartCoroutine(ClickWhenFacing());
                    }
				}
				else
				{
					// Compute the activation distance
					ComputeActivationDistance(avatarNav);

					// Navigate and check whether we get close enough
					if (avatarNav.NavigateTo(navigatorPosition, this, -1, new DefaultDelegate(AvatarStopped), avatarActivationRadius))
					{
						if (Game.IsDebugBuild)
						{
							Debug.Log("Navigating to " + gameObject.name + " at " + transform.position + ", dist: " + dist.magnitude + "..");
						}
					}
					else
					{
						Debug.LogWarning("Cannot navigate to " + gameObject.name + " at " + transform.position);
					}
				}
			}
		}

		private float avatarAgentRadius = -1;
		private float currentActivationDistance = 0;

		internal void NavigationUpdate(AvatarNavigator avatarNav, NavMeshAgent avatarAgent)
		{
			Vector3 dist = (avatarNav.transform.position - this.transform.position);
			dist.y = 0;

			// Inside the activation distance the agent is slowed by 15% per update and stopped
			// once its squared speed drops below 3 or it is within half the distance.
			if(dist.sqrMagnitude <= currentActivationDistance*currentActivationDistance)
			{
				avatarAgent.velocity = avatarAgent.velocity * 0.85f;
				float norm = dist.magnitude;

				if(avatarAgent.velocity.sqrMagnitude < (3f) || norm < currentActivationDistance * 0.5f)
				{
					avatarNav.StopNavigating();
				}
			}
		}

		/// <summary>
		/// Example: avatar radius 0.5 plus margin 0.3 plus a non-carving capsule obstacle of radius
		/// 1 gives 1.8, then raised to at least avatarActivationRadius and 0.5.
		/// </summary>
		private void ComputeActivationDistance(AvatarNavigator avatarNav)
		{
			// Add margin of 0.3
			currentActivationDistance = avatarAgentRadius + 0.3f;

			// Add own radius
			NavMeshObstacle obstacle = GetComponentInChildren<NavMeshObstacle>();
			// A carving or non-capsule obstacle is not used; a child NavMeshAgent radius is used
			// instead, if there is one.
			if (obstacle != null && !obstacle.carving && obstacle.shape == NavMeshObstacleShape.Capsule)
			{
				// Using cylinder shape -> use radius
				currentActivationDistance += obstacle.radius;
			}
			else
			{
				NavMeshAgent agent = GetComponentInChildren<NavMeshAgent>();
				if (agent != null)
				{
					currentActivationDistance += agent.radius;
				}
			}

			currentActivationDistance = Mathf.Max(avatarActivationRadius, Mathf.Max(0.5f, currentActivationDistance));
		}
        
		/// <summary>
		/// Set once the facing routine starts so a later avatar stop does not fire the click again;
		/// reset on every new avatar-activated click.
		/// </summary>
		private bool clickHandled = false;

		internal void PerformClick(AvatarNavigator avatarNav)
		{
			if (!clickHandled && avatarNav != null)
			{
				Vector3 navigatorPosition;
				if(applyNavigationOffset)
				{
					navigatorPosition = this.transform.position + navigationOffset;
				}
				else
				{
					navigatorPosition = this.transform.position;
				}

				Vector3 dist = avatarNav.transform.position - navigatorPosition;
				dist.y = 0f;

				// Checked against the activation radius from the offset target, not the larger
				// navigation distance.
				if(dist.sqrMagnitude <= avatarActivationRadius*avatarActivationRadius)
				{
					// An inactive object cannot run coroutines, so the click is invoked directly
					// instead.
					if(this.gameObject == null || 
						!this.gameObject.activeSelf ||
						!this.gameObject.activeInHierarchy)
					{
						// this can happen if the avatar clicks the node, navigates to it
						// and destroys it immediately..
						onClick.Invoke();
					}
					else
					{
						StartCoroutine(ClickWhenFacing());
					}
				}
			}
		}

		/// <summary>
		/// The loop exits if the avatar starts moving, in which case onClick is never invoked.
		/// </summary>
		private IEnumerator ClickWhenFacing()
		{
            clickHandled = true;

            if (ObjectMustFaceAvatar)
            {
                FaceAvatar();
            }

            if (avatarMustFaceObject)
			{
				AvatarNavigator avatarNav = AvatarNavigator.Instance;
				AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();

				// Wait for the avatar to stop moving and then rotate or require the angle to be
				// at certain threshold
				while(!locomotion.IsMoving)
				{
					Vector3 lookDirection = this.transform.position - avatarNav.transform.position;
					lookDirection.y = 0f;
					Quaternion desiredRotation = Quaternion.LookRotation(lookDirection);
					float angleDifference = Mathf.Abs(Mathf.DeltaAngle(
						desiredRotation.eulerAngles.y, avatarNav.transform.rotation.eulerAngles.y));
					// Within 10 degrees of facing; each frame closes the gap by about deltaTime *
					// 10 of the remaining rotation.
					if(angleDifference < (10f))
					{
						// about 10 degree angle then, play click on the map object
						onClick.Invoke();
						yield break;
					}
					else
					{
						// rotate the avatar slightly towards the target
						avatarNav.transform.rotation = Quaternion.Lerp(
							avatarNav.transform.rotation, desiredRotation, Time.deltaTime * (10f));
						// we do not really need to put the rotations on root motion
						// that well to work out.. since we kind of accept totally different
						// approaches here and indeed it's simplest to do rotation in the script.
					}

					yield return null;
				}
			}
			else
			{
				// do not consider the avatar orientation at all
				onClick.Invoke();
				yield break;
			}
		}

		private Coroutine makeObjectFacePlayerRoutine;

		/// <summary>
		/// Turn the object to face the player.
		/// </summary>
		public void FaceAvatar()
		{
			// Only one turning routine runs at a time; a new request replaces the old one.
			if (makeObjectFacePlayerRoutine != null)
			{
				StopCoroutine(makeObjectFacePlayerRoutine);
			}

			makeObjectFacePlayerRoutine = StartCoroutine(MakeObjectFacePlayer());
		}

		private IEnumerator MakeObjectFacePlayer()
		{
            AvatarNavigator avatarNav = AvatarNavigator.Instance;
            AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();

            while (!locomotion.IsMoving)
            {
                try
                {
                    Vector3 lookDirection = -this.transform.position + avatarNav.transform.position;
                    lookDirection.y = 0f;
                    Quaternion desiredRotation = Quaternion.LookRotation(lookDirection);
                    float angleDifference = Mathf.Abs(Mathf.DeltaAngle(
                        desiredRotation.eulerAngles.y, avatarNav.transform.rotation.eulerAngles.y));
                    // Compares against the avatar's yaw rather than this object's, so the stop
                    // condition follows the avatar's facing.
                    if (angleDifference < (10f))
                    {
                        // about 10 degree angle then, stop turning
                        break;
                    }
                    else
                    {
                        // rotate the object slightly towards the avatar
                        this.transform.rotation = Quaternion.Lerp(
                            this.transform.rotation, desiredRotation, Time.deltaTime * (8f));
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogException(e);
                    break;
                }

                yield return null;
            }
		}

		private void AvatarStopped()
		{
			// Unity's overloaded null check is true after the object was destroyed while the
			// avatar walked.
			if (this == null)
			{
				// item was removed
				return;
			}

			AvatarNavigator avatarNav = AvatarNavigator.Instance;
			PerformClick(avatarNav);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
            if (onPointerEnter != null)
            {
                onPointerEnter.Invoke();
            }
		}

		public void OnPointerExit(PointerEventData eventData)
		{
            if (onPointerExit != null)
            {
                onPointerExit.Invoke();
            }
		}
	}
}
