using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
    /// <summary>
    /// The climbing robot of ClimbingGame: four limbs on wires grab the rocks, and the body follows
    /// the limbs, as wallclimbgame's Climber does for WallClimbGame.
    /// </summary>
    public class Climber : MonoBehaviour
    {
        // limbs: LHand RHand LFoot RFoot
        [Header("Limbs"), SerializeField]
        private Transform monkeyLeftHand;
        [SerializeField]
        private Transform monkeyRightHand;
        [SerializeField]
        private Transform monkeyLeftLeg;
        [SerializeField]
        private Transform monkeyRightLeg;


        [Header("Wires"), SerializeField]
        private GameObject wireModel;
        [SerializeField]
        private int wireSubdivisions = 15;

        [Space]
        public bool autoGrabNearest;

        /// <summary>
        /// Delay before the limbs start climbing after a correct answer.
        /// </summary>
        public float climbAnimDelay = 0.5f;

        public ClimbingGame GameModule { get; set; }

        private LineRenderer[] wires = new LineRenderer[4];
        /// <summary>
        /// Index order is fixed as left hand, right hand, left foot, right foot and matches
        /// quadrantDirections in ClimbingGame.
        /// </summary>
        private Transform[] limbs = new Transform[4];
        private Vector3[] limbOffset = new Vector3[4];

        private Vector3 monkeyTargetPos;
        private Vector3[] limbTargetPos = new Vector3[4];
        private Transform[] limbTarget = new Transform[4];
        private bool[] limbTargetLock = new bool[4];


        private Vector3 monkeyVel;
        [SerializeField]
        private float monkeySmoothTime = 0.5f;

        private Vector3[] velocities = new Vector3[4];
        public float limbSmoothTime = 0.2f;

        /// <summary>
        /// Body turn toward the last picked item, -1..1 of a quarter turn round the vertical axis.
        /// </summary>
        private float bodyRotation;
        private float bodyAngle;
        private float bodyAngleVel;
        private Quaternion baseRotation;
        [SerializeField]
        private float bodyRotationSmoothTime = 0.3f;


        private Coroutine climbRoutine;
        private List<int> limbOrder = new List<int>() { 0, 1, 2, 3 };


        private void Awake()
        {
            limbs[0] = monkeyLeftHand;
            limbs[1] = monkeyRightHand;
            limbs[2] = monkeyLeftLeg;
            limbs[3] = monkeyRightLeg;

            // Each limb gets its own wire copy; the template is hidden afterwards so only the four
            // copies render.
            for (int i = 0; i < 4; i++)
            {
                limbTargetPos[i] = limbs[i].position;
                limbOffset[i] = limbs[i].localPosition;

                var wire = Instantiate(wireModel, transform);
                wires[i] = wire.GetComponent<LineRenderer>();
                wires[i].positionCount = wireSubdivisions + 1;
            }
            wireModel.SetActive(false);
            monkeyTargetPos = transform.position;
            baseRotation = transform.localRotation;
        }

        /// <summary>
        /// Each limb grabs the nearest rock in its quadrant once the game has placed the rocks.
        /// </summary>
        public void Init()
        {
            Vector3 myPos = transform.position;
            for (int q = 0; q < 4; q++)
            {
                var qDir = GameModule.quadrantDirections[q];
                // A minY of -10 lets the limbs take rocks below the climber as well.
                GameObject rock = GameModule.FindNearestRockInQuadrant(myPos, qDir.x, qDir.y, -10);
                if (rock != null)
                {
                    SetLimbTarget(q, rock.transform, rock.transform.position);
                }
            }
        }

        private void Update()
        {
            // Skips while paused, since SmoothDamp with a zero time step would divide by it.
            if (Time.deltaTime <= 0) return;

            Vector3 myPos = transform.position;

            // find new grab points
            if (autoGrabNearest)
            {
                for (int q = 0; q < 4; q++)
                {
                    var qDir = GameModule.quadrantDirections[q];

                    // A minY of -10 lets auto-grab pick rocks below the climber as well.
                    GameObject newTarget = GameModule.FindNearestRockInQuadrant(myPos, qDir.x, qDir.y, -10);

                    if (newTarget != null)
                    {
                        limbTargetPos[q] = newTarget.transform.position;
                        limbs[q].forward = myPos - limbTargetPos[q];
                    }
                    else
                    {
                        // With no rock in range the limb reaches 2 units out diagonally into its
                        // quadrant.
                        limbTargetPos[q] = myPos+new Vector3(qDir.x*2, qDir.y*2, 0);
                    }
                }
            }
            else
            {
                // The body follows the average of the four limb positions, keeping its own depth
                // so it stays in its plane.
                Vector3 target = Vector3.zero;
                for (int i = 0; i < 4; i++)
                {
                    target += limbs[i].position;
                }
                target *= 0.25f;
                target.z = myPos.z;

                monkeyTargetPos = target;
                transform.position = Vector3.SmoothDamp(myPos, monkeyTargetPos, ref monkeyVel, monkeySmoothTime);
            }

            // The turn is kept on top of the rotation the body started with.
            bodyAngle = Mathf.SmoothDamp(bodyAngle, bodyRotation * 90f, ref bodyAngleVel, bodyRotationSmoothTime);
            transform.localRotation = baseRotation * Quaternion.Euler(0, bodyAngle, 0);

            // update limbs pos
            for (int i = 0; i < 4; i++)
            {
                Transform limb = limbs[i];
                Vector3 tgtPos = limbTargetPos[i];

                // A limb that has reached its rock stays glued to that rock's transform.
                if (!autoGrabNearest && limbTargetLock[i] && limbTarget[i] != null)
                {
                    limb.position = limbTarget[i].position;
                    continue;
                }

                limb.forward = myPos - tgtPos;

                float distSqr = (limb.position - tgtPos).sqrMagnitude;
                // Within about 0.32 units (squared 0.1) the limb snaps and locks onto its target.
                if (distSqr < 0.1f)
                {
                    limb.position = tgtPos;
                    limbTargetLock[i] = true;
                }
                limb.position = Vector3.SmoothDamp(limb.position, tgtPos, ref velocities[i], limbSmoothTime);
            }

            // update wires
            UpdateWires(myPos);
        }

        /// <summary>
        /// True when a limb holds, or is on its way to, a point within distance of pos.
        /// </summary>
        public bool IsGrabbingNearPos(Vector3 pos, float distance)
        {
            for (int i = 0; i < 4; i++)
            {
                if ((limbTargetPos[i] - pos).sqrMagnitude < distance * distance)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform GetLimbTarget(int limb)
        {
            return limbTarget[limb];
        }

        /// <summary>
        /// Sends the limb of the given quadrant to the rock; a quadrant of -1 takes the rock's
        /// quadrant relative to the body. A picked item without a rock has nothing to grab.
        /// </summary>
        public void GrabClimbTarget(Transform target, int quadrant)
        {
            if (target == null) return;

            int targetQuadrant = quadrant >= 0 ? quadrant : GameModule.FindQuadrantForPos(transform.position, target.position);
            if(targetQuadrant >= 0 && targetQuadrant < 4)
            {
                SetLimbTarget(targetQuadrant, target, target.position);
            }
            else
            {
                Debug.LogWarning("Can't grab " + target.position+", q: "+targetQuadrant);
            }
        }

        /// <summary>
        /// Sends a limb to the position; a target transform keeps the limb on it once reached.
        /// </summary>
        public void SetLimbTarget(int limb, Transform target, Vector3 position)
        {
            limbTargetPos[limb] = position;
            limbs[limb].forward = transform.position - position;

            limbTarget[limb] = target;
            // Unlocking makes the limb travel toward the new target instead of staying on the old
            // one.
            limbTargetLock[limb] = false;
        }

        public void SetLimbsActive(bool active)
        {
            for (int i = 0; i < 4; i++)
            {
                limbs[i].gameObject.SetActive(active);
                wires[i].gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Turns the body toward a side: -1..1 of a quarter turn.
        /// </summary>
        public void ChangeBodyRotation(float rotation)
        {
            bodyRotation = rotation;
        }

        public void StartClimbingAnim(float delay, int lastMovedLimb = -1, float climbWait = 0.3f)
        {
            // Restarting cancels any climb already running so two routines never move limbs at
            // once.
            if (climbRoutine != null) StopCoroutine(climbRoutine);

            climbRoutine = StartCoroutine(ClimbingAnimRoutine(delay, lastMovedLimb, climbWait));
        }

        public bool IsClimbing()
        {
            return climbRoutine != null;
        }

        private IEnumerator ClimbingAnimRoutine(float delay, int lastMovedLimb, float climbWait)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            limbOrder.Shuffle();
            WaitForSeconds wait = new WaitForSeconds(climbWait);
            // Position is sampled once, so all four limbs search from where the body was at the
            // start.
            Vector3 pos = transform.position;

            for (int i = 0; i < 4; ++i)
            {
                int limbIndex = limbOrder[i];
                // The limb that just moved is skipped so it is not immediately reassigned.
                if (limbIndex == lastMovedLimb) continue;

                Vector2Int quadrant = GameModule.quadrantDirections[limbIndex];

                // Only rocks at least 0.1 above the limb's current target count, and not the rock
                // it holds, so each move goes upward.
                GameObject rock = GameModule.FindNearestRockInQuadrant(pos, quadrant.x, quadrant.y, limbTargetPos[limbIndex].y+0.1f, limbTarget[limbIndex]);

                if (rock != null)
                {
                    SetLimbTarget(limbIndex, rock.transform, rock.transform.position);
                }
                else
                {
                    Debug.LogWarning("Limb " + limbIndex + " didn't find a new grab point..");
                }

                yield return wait;
            }


            climbRoutine = null;
        }


        private void UpdateWires(Vector3 monkeyPos)
        {
            for (int z = 0; z < 4; z++)
            {
                LineRenderer wire = wires[z];

                int SUBDIVISIONS = wireSubdivisions;
                for (int i = 0; i <= SUBDIVISIONS; i++)
                {
                    float t = i / (float)SUBDIVISIONS;

                    Vector3 from = monkeyPos + limbOffset[z];
                    Vector3 to = limbs[z].position;

                    Vector3 dir = (to - from);
                    // Sag grows with squared length divided by 16 and caps at 1, e.g. a 2 unit
                    // wire gives 0.25, anything 4 units or longer gives 1.
                    float dropDist = Mathf.Clamp01(dir.sqrMagnitude * (1f / 4) * (1f / 4));

                    Vector3 control1 = from + dir * 0.75f - (Vector3.forward) * dropDist * 2 - new Vector3(dir.x * 0.5f, dir.y * 0.5f, 0);
                    Vector3 control2 = to - dir * 0.5f - new Vector3(dir.x * dropDist * dropDist * 0.5f, 0, 0) - (Vector3.forward) * dropDist * 0.5f;

                    wire.SetPosition(i, BezierUtil.GetBezierPoint(from, control1, control2, to, t));
                }
            }
        }
    }
}
