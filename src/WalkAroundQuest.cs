/*
 * Drives a map character on a NavMeshAgent that either wanders at random near its position or
 * follows a target, but only while awake. UpdateAnim switches between a disabled agent with an
 * enabled NavMeshObstacle when asleep and the reverse when awake, and it is also what fetches the
 * agent. Update therefore does nothing until UpdateAnim has run. Waking during an active
 * conversation defers that switch until one second after the conversation ends. The wake flag,
 * stop distance and follow target are saved to a versioned byte array and restored from it.
 */
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class WalkAroundQuest : QuateVia.adventuremap.serialization.SaveableScript
{
	private static readonly int PARAM_SPEED = Animator.StringToHash("Speed");

	public float WalkTime = 5;
	public float WalkRange = 10;
	private bool wake = false;
	private NavMeshAgent agent;
	private float timer;
	public bool followTarget = false;
	public QuateVia.adventuremap.serialization.IdentifiableMapObject target = null;
	private Animator animController;
	private bool hasParamSpeed;
	private Vector3 destination;
	/// <summary>
	/// -1 means no override, so the agent keeps its own stopping distance.
	/// </summary>
	private float stopDistance = -1;

	public float StopDistance
	{
		get => stopDistance;
		set
		{
			stopDistance = value;
			if (agent != null)
			{
				agent.stoppingDistance = value;
			}
		}
	}

	private void OnEnable()
	{
		animController = gameObject.GetComponentInChildren<Animator>();
		UpdateAnim();
		hasParamSpeed = false;
		if (animController != null)
		{
			foreach (AnimatorControllerParameter param in animController.parameters)
			{
				if (param.nameHash == PARAM_SPEED)
				{
					hasParamSpeed = true;
					break;
				}
			}
		}
	}

	void Update()
	{
		if(agent == null || !agent.enabled)
			return;
		if (!agent.isOnNavMesh)
		{
			// An agent that is off the NavMesh is warped every 5 seconds to the nearest NavMesh
			// point within 1 unit, if one exists.
			timer -= Time.deltaTime;
			if (timer < 0)
			{
				timer = 5;
				NavMeshHit hit;
				if (NavMesh.SamplePosition(transform.position, out hit, 1
					, NavMesh.AllAreas))
				{
					agent.Warp(hit.position);
				}
			}
			return;
		}

		if (hasParamSpeed)
		{
			// Normalised speed: an agent moving at half its maximum speed sets Speed to 0.5.
			animController.SetFloat(PARAM_SPEED, agent.velocity.magnitude / agent.speed);
		}

		if (followTarget)
		{
			Vector3 targetPosition;
			// With no identifiable target, the character follows the player avatar.
			if (target == null)
				targetPosition = QuateVia.adventuremap.AvatarNavigator.Instance.transform.position;
			else
				targetPosition = target.transform.position;
			
			// Re-targets only when the target has drifted more than 0.5 units from the current
			// destination, to avoid setting a path every frame.
			if (Vector3.Distance(destination, targetPosition) > 0.5f)
			{
				destination = targetPosition;
				agent.destination = targetPosition;
			}

			return;
		}

		timer -= Time.deltaTime;
		if (timer >= 0)
			return;
		
		// Next
		timer = WalkTime + Random.Range(0, 2);
		// Do not change position if offscreen
		bool onScreen = CameraFrustumPlanes.IsPointVisibleInViewPort(
			QuateVia.adventuremap.AdventureMap.Instance.MapCamera, transform.position);
		// The timer is already reset, so an off-screen character waits a full interval before
		// trying again.
		if (!onScreen)
			return;
		
		Vector3 nextPos = Random.insideUnitSphere * WalkRange;
		nextPos += transform.position;
		NavMeshHit result;
		// Picks a random point within WalkRange and snaps it to the NavMesh within the same range.
		if (NavMesh.SamplePosition(nextPos, out result, WalkRange,
			NavMesh.AllAreas))
		{
			agent.destination = result.position;
		}
		else
		{
			// On failure the next try comes sooner: a 6-second wait becomes 0.6 seconds.
			timer *= 0.1f;
		}
	}

	public bool IsWake()
	{
		return wake;
	}

	[ContextMenu("Wake up")]
	public void WakeUp()
	{
		if (wake)
			return;
		wake = true;
		timer = WalkTime;
		if (QuateVia.adventuremap.ConversationSystem.HasInstance && QuateVia.adventuremap.ConversationSystem.Instance.enabled)
			QuateVia.adventuremap.ConversationSystem.Instance.conversationEndCallback += UpdateAnimLater;
		else
			UpdateAnim();
	}

	public void Sleep(bool updateState)
	{
		// With updateState false only the flag changes, and the agent keeps moving until
		// UpdateAnim next runs.
		wake = false;
		if (updateState)
		{
			if (hasParamSpeed)
			{
				animController.SetFloat(PARAM_SPEED, 0);
			}
			UpdateAnim();
		}
	}

	void UpdateAnimLater()
	{
		StartCoroutine(UpdateAnimLaterRoutine());
		QuateVia.adventuremap.ConversationSystem.Instance.conversationEndCallback -= UpdateAnimLater;
	}

	System.Collections.IEnumerator UpdateAnimLaterRoutine()
	{
		yield return new WaitForSeconds(1);
		UpdateAnim();
	}

	public void StartFollowing(string name)
	{
		GameObject obj = GameObjectExtensions.FindApproximate(name);
		if (obj == null)
		{
			Debug.LogError("Didn't find GameObject '" + name + "' to follow!");
		}
		else
		{
			StartFollowing(obj);
		}
	}

	public void StartFollowing(GameObject targetObj)
	{
		followTarget = true;
		// If the object lacks an IdentifiableMapObject, target stays null and Update follows the
		// player avatar instead.
		target = targetObj.GetComponent<QuateVia.adventuremap.serialization.IdentifiableMapObject>();
		if (target == null)
		{
			Debug.LogError("Follow target object " + targetObj + " is not an identifiable map object!", targetObj);
		}
		WakeUp();
	}


	private void UpdateAnim()
	{
		NavMeshObstacle obs = GetComponentInChildren<NavMeshObstacle>();
		if (obs != null)
		{
			obs.enabled = !wake;
		}
		agent = GetComponentInChildren<NavMeshAgent>();
		if (agent != null)
		{
			agent.enabled = wake;
			// Applies the stored override again, since the agent is looked up anew on each call.
			if (stopDistance >= 0)
			{
				agent.stoppingDistance = stopDistance;
			}
		}
		if (wake)
		{
			QuateVia.adventuremap.NavMeshSpace navMeshSpace = GetComponent<QuateVia.adventuremap.NavMeshSpace>();
			if (navMeshSpace != null)
				navMeshSpace.makeNavMeshSpace = false;
		}
	}

	public override byte[] SerializeBytes()
	{
		using (var stream = new System.IO.MemoryStream())
		using (var writer = new System.IO.BinaryWriter(stream))
		{
			// Layout: int version, bool wake, float stopDistance, bool followTarget, int map
			// object ID with 0 for no target. DeserializeBytes reads the fields in this same
			// order.
			const int VERSION = 1;
			writer.Write(VERSION);
			
			writer.Write(wake);

			// v1:
			writer.Write(stopDistance);
			writer.Write(followTarget);
			if (target != null)
				writer.Write(target.mapObjectID); // Saving based on map ID. Later the serializator matches the target to the approximate object.
			else
				writer.Write(0);
			
			return stream.ToArray();
		}
	}
	
	public override void DeserializeBytes(byte[] bytes)
	{
		using (var stream = new System.IO.MemoryStream(bytes))
		using (var reader = new System.IO.BinaryReader(stream))
		{
			try
			{
				int version = reader.ReadInt32();
				
				wake = reader.ReadBoolean();

				// Version 0 data holds only the wake flag, so the other fields keep their current
				// values.
				if (version >= 1)
				{
					stopDistance = reader.ReadSingle();
					followTarget = reader.ReadBoolean();
					int targetMapObject = reader.ReadInt32();
					if (targetMapObject != 0)
					{
						target = QuateVia.adventuremap.AdventureMap.Instance.FindMapObjectByID(targetMapObject);
						targetMapObject = 0;
					}
					else
					{
						target = null;
					}
				}
				// This is inside the try block, so a read failure logs the exception and leaves
				// the agent and obstacle state unchanged.
				UpdateAnim();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
