/*
 * Builds a grid of random, jittered and rotated rocks at Start, keeps the camera level with the
 * climber, and answers the climber's spatial queries. The quadrant indices (up-left, up-right,
 * down-left, down-right) are shared with the climber's limb indices. Start hands this object to
 * the climber and to every rock's ClimbTarget, which their click and climb code relies on.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

namespace QuateVia.ingame.wallclimbgame
{
    public class WallClimbGame : MonoBehaviour
    {
        [Header("Wall Climb Game")]
        public Climber monkeyRobot;


        [Header("Rocks")]
        [SerializeField]
        private GameObject[] rockPrefabs;

        [SerializeField]
        private Transform rocksHolder;

        [SerializeField]
        private float rockPosVariance;

        [Range(0,1),SerializeField]
        private float rockDensity = 1;

        [SerializeField]
        private int rockAreaWidth = 2;

        [SerializeField]
        private int rockAreaHeight = 2;



        private Camera mainCam;

        private List<GameObject> rocks = new List<GameObject>();


        /// <summary>
        /// The order pairs with the limbs LHand, RHand, LFoot and RFoot, so hands use the upper
        /// quadrants and feet the lower ones.
        /// </summary>
        internal readonly Vector2Int[] quadrantDirections = new Vector2Int[]
        { 
            new Vector2Int(-1, 1), new Vector2Int(1, 1), 
            new Vector2Int(-1, -1),new Vector2Int(1, -1) 
        };


        private void Start()
        {
            mainCam = Camera.main;
            monkeyRobot.GameModule = this;

            // Cells lie two units apart, with x from -width to width and y from 0 to height, and
            // the x=0 column is left empty. A width and height of 2 give x in {-2, 2} and y in {0,
            // 2}, which is at most 4 rocks.
            for (int y = 0; y <= rockAreaHeight; y+=2) {
                for (int x = -rockAreaWidth; x <= rockAreaWidth; x+=2)
                {
                    // Random.value lies in [0,1], so a density of 1 keeps every cell and 0 keeps
                    // almost none.
                    if (x == 0 || Random.value > rockDensity) continue;

                    GameObject rockPrefab = rockPrefabs[Random.Range(0, rockPrefabs.Length)];
                    var go = Instantiate(rockPrefab, rocksHolder);

                    Vector2 randomCircle = Random.insideUnitCircle;
                    // The prefab's own local offset is kept, and a random jitter up to
                    // rockPosVariance is added.
                    go.transform.localPosition = new Vector3(x, y, 0) + rockPrefab.transform.localPosition + 
                        new Vector3(randomCircle.x*rockPosVariance, randomCircle.y * rockPosVariance,0);

                    go.transform.Rotate(new Vector3(0, 0, 360 * Random.value));
                    rocks.Add(go);
                    // Every rock prefab needs a ClimbTarget component.
                    go.GetComponent<ClimbTarget>().GameModule = this;
                }
            }
        }

        private void Update()
        {
            var camPos = mainCam.transform.position;
            // Only the camera's height follows the climber, and it never goes below 1.
            camPos.y = Mathf.Max(1, monkeyRobot.transform.position.y);
            mainCam.transform.position = camPos;
        }

        internal int FindQuadrantForPos(Vector3 monkeyPos, Vector3 targetPos)
        {
            Vector3 diff = targetPos - monkeyPos;

            // A zero offset counts as positive on that axis.
            int dirX = diff.x >= 0 ? 1 : -1;
            int dirY = diff.y >= 0 ? 1 : -1;

            // find the quadrant ( limb target area )
            for(int i=0;i<4;i++)
            {
                var qDir = quadrantDirections[i];
                if (dirX == qDir.x && dirY == qDir.y)
                    return i;
            }

            return -1;
        }

        internal GameObject FindNearestRockInQuadrant(Vector3 monkeyPos, int dirX, int dirY, out Vector3 limbDir, float minY = 0)
        {
            GameObject nearest = null;
            float dist = float.MaxValue;

            foreach (var rock in rocks)
            {
                Vector3 rockPos = rock.transform.position;

                // Rocks below minY are skipped before any other test.
                if (rockPos.y < minY) continue;

                Vector3 diff = rockPos - monkeyPos;
                int rockDirX = diff.x >= 0 ? 1 : -1;
                int rockDirY = diff.y >= 0 ? 1 : -1;


                // but only those which are in the same quadrant
                if (rockDirX == dirX && rockDirY == dirY)
                {
                    float sqrDist = diff.sqrMagnitude;
                    // Rocks more than 10 units away (a squared distance over 100) are ignored even
                    // when nearest.
                    if (sqrDist > 10 * 10) continue;

                    if (sqrDist < dist)
                    {
                        dist = sqrDist;
                        nearest = rock;
                    }
                }
            };


            if(nearest != null)
            {
                // The direction points from the rock to the body, the same convention the climber
                // uses for limb.forward.
                limbDir = monkeyPos - nearest.transform.position;
            }
            else
            {
                // When nothing is found, limbDir falls back to Vector3.forward and the method
                // returns null.
                limbDir = Vector3.forward;
            }

            return nearest;
        }
    }
}
