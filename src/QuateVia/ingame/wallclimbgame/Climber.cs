/*
 * Animates a four-limbed climber whose limbs reach for rocks, and draws a curved wire from the
 * body to each limb. Limb indices 0..3 match WallClimbGame.quadrantDirections, so hands reach up
 * and feet reach down. Each frame Update sets targets or moves the body, eases the limbs, then
 * redraws the wires. GrabClimbTarget, called from clicks, and the climbing coroutine write the
 * same per-limb target arrays. GameModule must be set before Update or a grab runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.wallclimbgame
{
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

        [Space, SerializeField]
        private bool autoGrabNearest;

        public WallClimbGame GameModule { get; set; }

        private LineRenderer[] wires = new LineRenderer[4];
        private Transform[] limbs = new Transform[4];
        /// <summary>
        /// Each limb's local position at Awake, used later as that limb's wire anchor relative to
        /// the body.
        /// </summary>
        private Vector3[] limbOffset = new Vector3[4];

        private Vector3 monkeyTargetPos;
        private Vector3[] limbTargetPos = new Vector3[4];
        private Transform[] limbTarget = new Transform[4];
        /// <summary>
        /// A locked limb has reached its target and from then on follows the target transform
        /// directly.
        /// </summary>
        private bool[] limbTargetLock = new bool[4];


        private Vector3 monkeyVel;
        [SerializeField]
        private float monkeySmoothTime = 0.5f;

        private Vector3[] velocities = new Vector3[4];
        [SerializeField]
        private float limbSmoothTime = 0.2f;


        private Coroutine climbRoutine;
        private List<int> limbOrder = new List<int>() { 0, 1, 2, 3 };


        private void Awake()
        {
            limbs[0] = monkeyLeftHand;
            limbs[1] = monkeyRightHand;
            limbs[2] = monkeyLeftLeg;
            limbs[3] = monkeyRightLeg;

            for (int i = 0; i < 4; i++)
            {
                limbTargetPos[i] = limbs[i].position;
                limbOffset[i] = limbs[i].localPosition;

                // Each wire is a copy of the template made as a child. A line with 15 subdivisions
                // needs 16 points, hence the +1.
                var wire = Instantiate(wireModel, transform);
                wires[i] = wire.GetComponent<LineRenderer>();
                wires[i].positionCount = wireSubdivisions + 1;
            }
            // Only the template is hidden; the copies made before this line stay active.
            wireModel.SetActive(false);
            monkeyTargetPos = transform.position;
        }

        private void Update()
        {
            // Skips frames with no elapsed time, such as when the time scale is 0.
            if (Time.deltaTime <= 0) return;

            Vector3 myPos = transform.position;

            // find new grab points
            if (autoGrabNearest)
            {
                for (int q = 0; q < 4; q++)
                {
                    var qDir = GameModule.quadrantDirections[q];

                    Vector3 limbDir;
                    // A minimum height of -10 makes practically every rock a candidate.
                    GameObject newTarget = GameModule.FindNearestRockInQuadrant(myPos, qDir.x, qDir.y, out limbDir, -10);

                    if (newTarget != null)
                    {
                        limbTargetPos[q] = newTarget.transform.position;
                        limbs[q].forward = limbDir;
                    }
                    else
                    {
                        // With no rock in the quadrant, the limb reaches two units out diagonally
                        // in that quadrant's direction.
                        limbTargetPos[q] = myPos+new Vector3(qDir.x*2, qDir.y*2, 0);
                    }
                }
            }
            else
            {
                // The body's target is the mean of the four limb positions, keeping its own z.
                // Limbs at (0,2), (2,2), (0,0) and (2,0) give (1,1). In auto-grab mode the body is
                // not moved here.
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


            // update limbs pos
            for (int i = 0; i < 4; i++)
            {
                Transform limb = limbs[i];
                Vector3 tgtPos = limbTargetPos[i];

                // Locked limbs snap to their rock and skip the easing below.
                if (!autoGrabNearest && limbTargetLock[i] && limbTarget[i] != null)
                {
                    limb.position = limbTarget[i].position;
                    continue;
                }

                limb.forward = myPos - tgtPos;

                float distSqr = (limb.position - tgtPos).sqrMagnitude;
                // A squared distance under 0.1 (about 0.32 units) snaps the limb and locks it, so
                // the next frame follows the rock through the branch above.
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

        internal void GrabClimbTarget(ClimbTarget target)
        {
            // The quadrant comes from the sign of the rock's offset from the body, and that picks
            // which limb grabs.
            int targetQuadrant = GameModule.FindQuadrantForPos(transform.position, target.transform.position);
            if(targetQuadrant >= 0 && targetQuadrant < 4)
            {
                limbTargetPos[targetQuadrant] = target.transform.position;
                limbs[targetQuadrant].transform.forward = transform.position - target.transform.position;

                limbTarget[targetQuadrant] = target.transform;
                // Unlocking makes the limb ease toward the rock before it sticks.
                limbTargetLock[targetQuadrant] = false;
            }
            else
            {
                Debug.LogWarning("Can't grab " + target.transform.position+", q: "+targetQuadrant);
            }
        }

        public void StartClimbingAnim(float delay, int lastMovedLimb = -1)
        {
            // Stopping the previous pass keeps two passes from retargeting limbs at once.
            if (climbRoutine != null) StopCoroutine(climbRoutine);

            climbRoutine = StartCoroutine(ClimbingAnimRoutine(delay, lastMovedLimb));
        }

        private IEnumerator ClimbingAnimRoutine(float delay = 0, int lastMovedLimb = -1)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            limbOrder.Shuffle();
            WaitForSeconds wait = new WaitForSeconds(0.3f);
            // The body position is read once, so every search in a pass is relative to where the
            // body was when the pass began.
            Vector3 pos = transform.position;

            for (int i = 0; i < 4; ++i)
            {
                int limbIndex = limbOrder[i];
                // The last moved limb keeps its hold, and skipping it also skips the wait.
                if (limbIndex == lastMovedLimb) continue;

                Vector2Int quadrant = GameModule.quadrantDirections[limbIndex];

                Vector3 limbDir;
                // Only rocks above the limb's current target are considered. A hold at y=4 allows
                // rocks at y≥4.1, which drives the climb upward.
                GameObject rock = GameModule.FindNearestRockInQuadrant(pos, quadrant.x, quadrant.y, out limbDir,limbTargetPos[limbIndex].y+0.1f);

                if (rock != null)
                {
                    limbTargetPos[limbIndex] = rock.transform.position;
                    limbs[limbIndex].forward = limbDir;
                    limbTarget[limbIndex] = rock.transform;
                    limbTargetLock[limbIndex] = false;
                }
                else
                {
                    Debug.LogWarning("Limb " + limbIndex + " didn't find a new grab point..");
                }

                // Limbs move 0.3 seconds apart.
                yield return wait;
            }


            climbRoutine = null;
        }


        /// <summary>
        /// Each wire passes two control points and a parameter t to BezierUtil.GetBezierPoint.
        /// dropDist is the squared wire length over 16, clamped to 1, so a length of 2 gives 0.25
        /// and any length from 4 up gives full sag. The control points are pushed toward negative z
        /// by dropDist. In x and y, control1 sits a quarter of the way from the anchor, because
        /// 0.75 minus 0.5 of dir leaves 0.25.
        /// </summary>
        private void UpdateWires(Vector3 monkeyPos)
        {
            for (int z = 0; z < 4; z++)
            {
                LineRenderer wire = wires[z];

                int SUBDIVISIONS = wireSubdivisions;
                for (int i = 0; i <= SUBDIVISIONS; i++)
                {
                    // t runs from 0 to 1 inclusive, so the first and last points lie exactly on
                    // the anchor and the limb.
                    float t = i / (float)SUBDIVISIONS;

                    Vector3 from = monkeyPos + limbOffset[z];
                    Vector3 to = limbs[z].position;

                    Vector3 dir = (to - from);
                    float dropDist = Mathf.Clamp01(dir.sqrMagnitude * (1f / 4) * (1f / 4));

                    Vector3 control1 = from + dir * 0.75f - (Vector3.forward) * dropDist * 2 - new Vector3(dir.x * 0.5f, dir.y * 0.5f, 0);
                    Vector3 control2 = to - dir * 0.5f - new Vector3(dir.x * dropDist * dropDist * 0.5f, 0, 0) - (Vector3.forward) * dropDist * 0.5f;

                    wire.SetPosition(i, BezierUtil.GetBezierPoint(from, control1, control2, to, t));

                    // These lines only draw the control points for debugging.
                    Debug.DrawLine(from, control1, Color.red);
                    Debug.DrawLine(to, control2, Color.green);
                }
            }
        }
    }
}
