/*
 * Drives the avatar's walk animation and head look-at from its NavMeshAgent. StartMoving and
 * StopMoving switch the agent on and off, and StopMoving disables it, so Update returns early
 * until movement starts again. While the agent is on the navmesh, Update feeds its speed to the
 * Animator and sets the eye target to the path's steering point, unless OverrideLookAtPosition has
 * set a timed target. The Animator's IK pass is forwarded through a dispatcher added in Start and
 * eases the head's look-at point and weight toward that target. Start fills head, eyeFollower and
 * the dispatcher, so it must run before the per-frame code.
 */
using UnityEngine;
using UnityEngine.AI;
using QuateVia.avatar;

namespace QuateVia.adventuremap {
// Responsible for avatar's eye and animation control
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(EyeFollower))]
public class AvatarLocomotion : MonoBehaviour {

  /// <summary>
  /// Hashing the parameter name once lets every SetFloat/GetFloat call skip the string lookup.
  /// </summary>
  private static readonly int ANIM_SPEED = Animator.StringToHash("Speed");

  // animation controller
  Animator _animController;
  /// <summary>
  /// Found lazily in children, so it works when the Animator sits on a child model; StopMoving, run
  /// from Start, reaches it only through this property.
  /// </summary>
  public Animator AnimController {
    get {
      if (_animController == null) {
        _animController = gameObject.GetComponentInChildren<Animator>();
      }
      return _animController;
    }
  }

  [Header("Walking animation")]
  [SerializeField]
  private float walkAnimationSpeed = 1.0f;


  //navigator
  NavMeshAgent agent;
  /// <summary>
  /// Captured from the agent in Start so the navigator can restore it whenever no explicit stopping
  /// distance is given.
  /// </summary>
  internal float DefaultStoppingDistance { get; private set; }

  // eyes
  EyeFollower eyeFollower;
  
  /// <summary>
  /// lookAtTargetPosition is where the head should end up looking; lookAtPosition is the eased
  /// point actually given to the Animator each IK pass.
  /// </summary>
  [Header("Look At")]
  private Vector3 lookAtTargetPosition;
  [SerializeField]
  private float lookAtCoolTime = 0.2f;
  [SerializeField]
  private float lookAtHeatTime = 0.2f;
  [SerializeField]
  private float headTurningSpeed = 1f;
  [SerializeField]
  private float lookAtDelay = 0.5f;

  Transform head = null;
  Vector3 lookAtPosition = new Vector3();
  float lookAtWeight = 0f;
  /// <summary>
  /// Seconds left during which the moving branch of Update keeps lookAtTargetPosition instead of
  /// the steering target.
  /// </summary>
  float lookAtOverrideTime = 0f;

  /// <summary>
  /// Update waits until two frames after this before auto-stopping, because the agent's velocity is
  /// still zero right after StartMoving.
  /// </summary>
  int startedMovingOnFrame = 0;
  MapCamera mapCamera;

  AvatarFootstepEffects footstepEffects;

  public bool IsMoving {
    get {
      if (agent == null) {
        return false;
      }
      // Comparing squared speed to 0.001 means about 0.03 units per second counts as moving.
      return agent.velocity.sqrMagnitude > 0.001f;      
    }
  }

  public bool IsLooking { get; set;}

  /// <summary>
  /// The target is placed 5 units from the avatar toward pos, e.g. pos 20 units east gives a point
  /// 5 units east; a duration of zero or less falls back to lookAtDelay.
  /// </summary>
  internal void OverrideLookAtPosition(Vector3 pos, float duration = -1f) {
    Vector3 dir = pos - transform.position;
    lookAtTargetPosition = transform.position + dir.normalized * 5f;
    if (duration > 0) {
      lookAtOverrideTime = duration;
    } else {
      lookAtOverrideTime = lookAtDelay;
    }
  }

  void Awake () {
    agent = GetComponent<NavMeshAgent>();
    footstepEffects = GetComponent<AvatarFootstepEffects>();
  }

  void Start () {
    agent.enabled = true;
    // Warping to the current transform snaps the agent onto the navmesh where the avatar was
    // placed.
    agent.Warp(transform.position);
    agent.updateRotation = true;
    DefaultStoppingDistance = agent.stoppingDistance;

    // OnAnimatorIK is only sent to the Animator's own object, so the dispatcher is attached there
    // and forwards to OnAnimatorIKEvent.
    AnimatorEventDispatcher animatorEventDispatcher = AnimController.gameObject.AddComponent<AnimatorEventDispatcher>();
    animatorEventDispatcher.onAnimatorIK += OnAnimatorIKEvent;

    eyeFollower = GetComponent<EyeFollower>();
    head = eyeFollower.head.transform;
    lookAtTargetPosition = lookAtPosition = head.position + head.forward;
    IsLooking = true;

    AdventureMap adventureMap = AdventureMap.Instance;
  	mapCamera = adventureMap.MapCamera.GetComponent<MapCamera>();
    if (footstepEffects != null) {
      footstepEffects.InitializeFootstepEffects(gameObject);
    }

    // Leaves the avatar idle with the agent disabled and Speed at zero until StartMoving.
    StopMoving();

  }

  public void StartMoving() {
    agent.enabled = true;
    if (agent.isOnNavMesh) {
      agent.isStopped = false;
    }

    agent.updateRotation = true;
    IsLooking = true;
    startedMovingOnFrame = Time.frameCount;
  }

  public void StopMoving() {
    if (agent.isOnNavMesh) {
      agent.ResetPath();
      agent.isStopped = true;
    }
    agent.updateRotation = false;
    agent.velocity = Vector3.zero;

    // disable navmesh agent to avoid it moving transform
    agent.enabled = false;
    
    if (AnimController != null) {
      AnimController.SetFloat(ANIM_SPEED, 0);
    }
    if (footstepEffects != null) {
      footstepEffects.EnableEffect(false);
    }
  }

  void Update () {
    if (!agent.isOnNavMesh) {
      return;
    }

    Vector3 velocity = agent.velocity;
    var sqrSpeed = velocity.sqrMagnitude;

    // update animation state
    AnimController.SetFloat(ANIM_SPEED, velocity.magnitude / agent.speed * walkAnimationSpeed);
    
    // While slowing inside the stopping distance but not yet still, neither branch runs and the
    // last eye target stays.
    if (sqrSpeed > 0 && agent.remainingDistance > agent.stoppingDistance && agent.hasPath) {

      // moving ***************************************************

      // eyes look at navmesh agent target

      Vector3 lookTarget = lookAtTargetPosition;
      if (lookAtOverrideTime > 0) {
        lookAtOverrideTime -= Time.deltaTime;
      } else {
        lookTarget = agent.steeringTarget + transform.forward;
      }

      // Flattening to head height keeps the gaze horizontal.
      lookTarget.y = head.position.y;
      lookAtTargetPosition = lookTarget;
      eyeFollower.lookAtPosition = lookTarget;

      if (AvatarAnimationAudio.GiantMode && mapCamera != null) {
        var speed = AnimController.GetFloat(ANIM_SPEED);
        // Shake builds up per frame, e.g. Speed 1 adds 0.025 each frame.
        mapCamera.ShakeTimer += speed * 0.025f;
        if (footstepEffects != null) {
          footstepEffects.UpdateEffect();
        }
      }
    } else if (sqrSpeed < 0.0001f) {
      eyeFollower.lookAtPosition = lookAtTargetPosition;
      // Once nearly still, the agent is stopped and disabled, which makes later Updates return
      // early.
      if (!agent.isStopped && Time.frameCount > startedMovingOnFrame+1) {
        StopMoving();
      }
    }
  }

    void OnAnimatorIKEvent(int layerIndex) {
        // Both points go to head height so the turn below stays in the horizontal plane.
        lookAtTargetPosition.y = lookAtPosition.y = head.position.y;

        // update lookAtWeight
        var targetLookAtWeight = IsLooking ? 1 : 0;

        // A target within 1 unit of the head is replaced by a point 2 units ahead, so the gaze
        // never tries to look at the avatar itself.
        if ((head.position - lookAtTargetPosition).sqrMagnitude <= 1f)
        {
            lookAtTargetPosition = head.position + transform.forward * 2f;
        }
        
        // Turning slows as the eased point nears the target: a gap of 3 units or more gives factor
        // 1, a gap of 1.5 gives 2.25 / 9 = 0.25.
        var turnSpeedFactor = Mathf.Clamp01((lookAtTargetPosition - lookAtPosition).sqrMagnitude / 9);

        var targetDir = lookAtTargetPosition - head.position;
        var currentDir = lookAtPosition - head.position;

        // move lookAtPosition towards lookAtTargetPosition
        // turn speed depends on old distance between lookAtTarget and lookAt
        currentDir = Vector3.RotateTowards(currentDir, targetDir,
                            headTurningSpeed * Time.deltaTime * turnSpeedFactor, Mathf.Infinity);

        currentDir.y = 0;

        lookAtPosition = head.position + currentDir;

        // move lookAtWeight towards target weight
        float coolingTime = targetLookAtWeight > lookAtWeight ? lookAtHeatTime : lookAtCoolTime;
        lookAtWeight = Mathf.MoveTowards(lookAtWeight, targetLookAtWeight, Time.deltaTime / (coolingTime));

        // Weights are body 0.1, head 0.5 and eyes 0, with clamp 0.5.
        AnimController.SetLookAtWeight(lookAtWeight, 0.1f, 0.5f, 0.0f, .5f);
        AnimController.SetLookAtPosition(lookAtPosition);
    }
}

}
