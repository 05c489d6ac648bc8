/*
 * Moves the avatar across the map as a singleton. NavigateTo snaps the requested point to a
 * reachable navmesh spot, picks a stopping distance, computes a path and hands it to
 * AvatarLocomotion, or returns false when no path exists. Update watches
 * AvatarLocomotion.IsMoving: when the avatar goes from moving to stopped, it calls the one-shot
 * onNavigationFinished listener, and after secondsBeforeIdle of standing still it raises
 * onIdleEvent once. FixedUpdate lets the clicked MapObjectClickable react while the avatar walks
 * toward it. SetStartingPosition and Warp place the avatar directly, with an optional terrain
 * raycast and navmesh sampling.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using QuateVia.avatar;

namespace QuateVia.adventuremap {

// Responsible for the avatar's navigation in the map: sets destination, catches navigation events
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(AvatarLocomotion))]
public class AvatarNavigator : MonoBehaviour {

  /// <summary>
  /// One-shot listener: it is cleared before it is invoked, cleared on disable, and replaced by
  /// each NavigateTo.
  /// </summary>
  public DefaultDelegate onNavigationFinished;
  /// <summary>
  /// Set each frame the avatar moves; the moving-to-stopped transition fires the listener.
  /// </summary>
  bool wasMoving = false;

  [Header("Idling")]
  [SerializeField]
  private float secondsBeforeIdle = 2;
  float idleTimer = 0;
  bool idleEventFired = false;

  public UnityEvent onIdleEvent = new UnityEvent();

  NavMeshAgent agent;

  AvatarLocomotion locomotion;

  public Vector3 TargetPos => agent.destination;

  /// <summary>
  /// The most recent Awake wins, and OnDestroy clears it.
  /// </summary>
  private static AvatarNavigator _instance;
  public static bool HasInstance => _instance != null;
  public static AvatarNavigator Instance => _instance;


  int walkableMask;

  MapObjectClickable navigationTargetClickable;
  public MapObjectClickable GetNavigationTargetClickable() {
    return navigationTargetClickable;
  }

  void Awake () {
    agent = GetComponent<NavMeshAgent>();
    locomotion = GetComponent<AvatarLocomotion>();
    _instance = this;
    // Combines the Walkable area bit with the bit of area 4 for all sampling and path queries.
    walkableMask = (1 << NavMesh.GetAreaFromName("Walkable")) | 1 << MapPath.PATH_AREA_WALKABLE;
  }

  void OnDisable() {
    onNavigationFinished = null;
  }

  void OnDestroy() {
    _instance = null;
  }



  // call this only after the Level context has been updated!
  public bool SetStartingPosition(Vector3 pos) {
        RaycastHit hit;
        // The ray starts 5 units above pos and runs 30 units down, so it finds Terrain-layer
        // ground from 5 above to 25 below pos.
        if (Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down,
                            out hit, 30f, (1 << LayerMask.NameToLayer("Terrain")))) {
            pos = hit.point;
        }
        LocalizedNavMesh.Instance.UpdateNavMeshWithPosition(pos);

        bool foundSuitablePosition = false;
        NavMeshHit navMeshHit;

        // Searches up to 10 units for walkable navmesh; if nothing is found, the avatar is still
        // placed at the raw point and the method returns false.
        if (NavMesh.SamplePosition(pos, out navMeshHit, 10f, walkableMask)) {
            agent.Warp(navMeshHit.position);
            // The transform is set too, so the position matches in the same frame.
            transform.position = navMeshHit.position;
            foundSuitablePosition = true;
        } else {
            Debug.LogWarning("Didn't find suitable position for the avatar near " + pos);
            agent.Warp(pos);
            transform.position = pos;
        }

        // The locomotion component is enabled here.
        locomotion.enabled = true;
        return foundSuitablePosition;
    }

    public void Warp(Vector3 pos, bool raycastToTerrain, bool sampleNavMesh = false) {
        if (raycastToTerrain) {
            RaycastHit hit;
            if (Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down,
                            out hit, 30f, (1 << LayerMask.NameToLayer("Terrain")))) {
                pos = hit.point;
            }
        }

        if (sampleNavMesh) {
            pos = SamplePositionFromNavMeshThatAgentCanReach(pos);
        }

        agent.Warp(pos);
        transform.position = pos;
    }

    Vector3 SamplePositionFromNavMeshThatAgentCanReach(Vector3 pos)
    {
        NavMeshPath path = new NavMeshPath();

        NavMeshHit navMeshHit;
        // A point more than 4 units from walkable navmesh is kept as is.
        if (NavMesh.SamplePosition(pos, out navMeshHit, 4f, walkableMask)) {
            pos = navMeshHit.position;
        }

        // The path is only computed when the agent is already on the navmesh; otherwise the
        // sampled point is returned.
        if (agent.isOnNavMesh) {
            agent.enabled = true;
            agent.CalculatePath(pos, path);
            // Partial paths also count, so the last corner is the closest point the agent can
            // reach, e.g. the near shore when the target lies across water.
            if (path.status != NavMeshPathStatus.PathInvalid) {
                Vector3[] corners = path.corners;
                for (int i = 1; i < corners.Length; i++) {
                Debug.DrawLine(corners[i-1], corners[i], Color.blue, 5);
                }
                pos = corners[corners.Length-1];
            }
        }
        return pos;
    }

  public void StopNavigating() {
    locomotion.StopMoving();
    navigationTargetClickable = null;
    // Fires any pending listener at once, since no movement will follow.
    CallFinishedListener();
  }

  // only called when we know we want to move
  public bool NavigateTo(Vector3 targetPos, MapObjectClickable clickedObject = null,
                         float stoppingDistance = -1, DefaultDelegate navigationFinishedListener = null, float activationRadius = -1) {
    navigationTargetClickable = clickedObject;

    // This is a global NavMesh setting and applies to every agent.
    NavMesh.avoidancePredictionTime = 0f;

    if (Ekapeli.CheatsEnabled || AdventureMapLevelSelector.AvatarWarping) {
      // shortcut for testing and debugging: jump to location
      if (AdventureMapLevelSelector.AvatarWarping || GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.LeftCommand)) {
        NavMeshHit navMeshHit;
        if (NavMesh.SamplePosition(targetPos, out navMeshHit, 4f, walkableMask)) {
          targetPos = navMeshHit.position;
        }
        // The listener is stored before StopNavigating, so it runs right after the jump.
        onNavigationFinished = navigationFinishedListener;
        Warp(targetPos, false);
        StopNavigating();
        if (AdventureMapLevelSelector.HasInstance) {
            AdventureMapLevelSelector.Instance.VisualizeClick(targetPos, NavMeshPathStatus.PathPartial);
        }
        return true;
      }
    }

    Vector3 originalTarget = targetPos;
    targetPos = SamplePositionFromNavMeshThatAgentCanReach(targetPos);
    
    if (clickedObject != null) {
      // The squared threshold of 0.01 means the target moved at least 0.1 units while being
      // snapped.
      if ((originalTarget - targetPos).sqrMagnitude >= 0.01f) {
        // target position was on unwalkable area -> set stopping distance a little so the avatar doesn't try to climb in -> get stuck    
        stoppingDistance = 0.5f;
      }
    }

    // A negative value means the locomotion's default is used.
    if (stoppingDistance >= 0) {
      agent.stoppingDistance = stoppingDistance;
    } else {
      agent.stoppingDistance = locomotion.DefaultStoppingDistance;
    }

    Debug.DrawLine(targetPos + new Vector3(-1, 0, 0), targetPos + new Vector3(1, 0, 0), Color.red, 2.0f);
    Debug.DrawLine(targetPos + new Vector3(0, 0, -1), targetPos + new Vector3(0, 0, 1), Color.red, 2.0f);

    locomotion.OverrideLookAtPosition(targetPos);
    locomotion.IsLooking = true;
    // A new command restarts idle counting.
    idleTimer = 0;
    idleEventFired = false;

    // Start moving only if can reach destination
    var path = new NavMeshPath();
    agent.enabled = true;

    // Pulls an off-mesh agent back onto navmesh within 10 units, so the path can be computed.
    if (!agent.isOnNavMesh) {
        NavMeshHit navMeshHit;
        if (NavMesh.SamplePosition(agent.transform.position, out navMeshHit, 10f, walkableMask)) {
            agent.Warp(navMeshHit.position);
        }
    }
     
    var status = NavMeshPathStatus.PathInvalid; // returns false if not on navmesh
    if (agent.isOnNavMesh) {
        agent.CalculatePath(targetPos, path);
        status = path.status;
    }
    

    if (AdventureMapLevelSelector.HasInstance) {
        AdventureMapLevelSelector.Instance.VisualizeClick(originalTarget, status);
    }

    if (status == NavMeshPathStatus.PathInvalid) {
        onNavigationFinished = null;
        return false;
    } else {
      agent.SetPath(path);
      locomotion.StartMoving();
      // Reset so that the first frames, while velocity is still zero, do not count as arriving.
      wasMoving = false;
      onNavigationFinished = navigationFinishedListener;
      return true;
    }
  }

  void FixedUpdate() {
    if (locomotion.IsMoving && navigationTargetClickable != null && onNavigationFinished != null) {
      // Runs only while the walk has a pending listener.
      navigationTargetClickable.NavigationUpdate(this, agent);
    }
  }

  void Update () {

    if (!locomotion.IsMoving) {

      // was not moving
      if (wasMoving && onNavigationFinished != null) {
        CallFinishedListener();
        wasMoving = false;
      }

      // start counting for idle
      if (!idleEventFired) {
        idleTimer += Time.deltaTime;
        // The latch is set only when the event exists; the timer is reset by moving or by
        // NavigateTo.
        if (idleTimer >= secondsBeforeIdle) {
          if (onIdleEvent != null) {
            onIdleEvent.Invoke();
            idleEventFired = true;
          }
          // Subtracting keeps any overshoot instead of dropping it.
          idleTimer -= secondsBeforeIdle;
        }
      }
    } else if (locomotion.IsMoving) {
      // moving
      idleTimer = 0;
      wasMoving = true;
    }
  }

  void CallFinishedListener() {
    if (onNavigationFinished != null) {
      // Cleared before invoking, so a callback that starts a new navigation can set a new listener
      // without it being wiped.
      var callback = onNavigationFinished;
      onNavigationFinished = null;
      callback();
    }
  }
}
}
