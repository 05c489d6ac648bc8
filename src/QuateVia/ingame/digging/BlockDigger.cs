/*
 * Moves the digging player one block by digging or walking, using coroutines that drive the grid
 * center, avatar animation, sounds and scenery together. MoveThrough inspects a block group's
 * children: if no diggable child is flagged digged it walks, otherwise it digs, with rock or dirt
 * effects chosen by whether a rock is present. Both paths shift the grid center by one cell, then
 * tween the movable objects by one block while updating dig progress. IsActive reports either
 * activity, and a second MoveThrough while digging logs an error and returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class BlockDigger : MonoBehaviour
    {
        /// <summary>
        /// This flag is set for the whole of MoveThrough or HitObstacle, so it stays true while
        /// MoveThrough walks.
        /// </summary>
        private bool isDigging;
        private bool isWalking;

        [SerializeField] private Transform[] movableObjects;
        [SerializeField] private GameObject[] backgroundObjects;
        [SerializeField] private bool invertMoving;

        [SerializeField] private Blocks ground;
        [SerializeField] private DiggingGameAvatar avatar;
        [SerializeField] private DiggingGameSounds sounds;

        [SerializeField] private float diggingDuration = 2;
        [SerializeField] private float walkingDuration = 1;

        /// <summary>
        /// Counts Down digs only. Reaching 2 hides the background objects.
        /// </summary>
        private int digDepthCounter = 0;

        private Camera mainCam;

        public bool IsActive
        {
            get { return isDigging || isWalking; }
        }

        public float DiggingDuration
        {
            get { return diggingDuration; }
        }

        void Awake()
        {
            mainCam = Camera.main;
        }

        /// <summary>
        /// Plays the clank sound and shakes the camera, reveals the group's rock if one exists,
        /// then waits for the avatar's obstacle animation. The grid center does not move.
        /// </summary>
        public IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
        {
            isDigging = true;
            sounds.PlayClankSound();
            mainCam.GetComponent<CameraShake>().Shake(0.5f);

            var rock = ground.GetBlock<RockBlock>(blockGroup);
            if (rock!=null)
            {
                rock.IsVisible = true;
            }
            yield return StartCoroutine(avatar.HitObstacle(blockGroup, ground.Grid.BlockSize.x, ground.ItemBlockColor));
            isDigging = false;
        }

        /// <summary>
        /// Gives the world offset the scenery moves by, opposite the travel direction: Down gives
        /// plus block height, Left plus block width and Right minus block width, and invertMoving
        /// flips the sign. Any other direction gives zero. For a block size of 2 by 1, Left gives
        /// (2, 0, 0).
        /// </summary>
        private Vector3 GetWorldCoordinateOffset(DigStep direction)
        {
            Vector3 offset = Vector3.zero;

            switch (direction)
            {
                case DigStep.Down:
                    offset = new Vector3(0, ground.Grid.BlockSize.y, 0);
                    break;
                case DigStep.Left:
                    offset = new Vector3(ground.Grid.BlockSize.x, 0, 0);
                    break;
                case DigStep.Right:
                    offset = new Vector3(-ground.Grid.BlockSize.x, 0, 0);
                    break;
            }

            if (invertMoving)
            {
                offset *= -1;
            }

            return offset;
        }

        /// <summary>
        /// When moveObjects is false, the grid center, avatar and dig progress still update, but
        /// movableObjects stay in place.
        /// </summary>
        public IEnumerator MoveThrough(Transform blockGroup, DigStep direction, bool moveObjects = true)
        {
            if (this.isDigging)
            {
                Debug.LogError("Already digging!");
                yield break;
            }

            this.isDigging = true;

            SpriteBlock obstacleBlock = null;
            var blocksToDig = new List<DiggableBlock>();
            for (int i = 0; i < blockGroup.childCount; i++)
            {
                var child = blockGroup.GetChild(i);
                var blockComponent = child.GetComponent<Block>();
                if (blockComponent is BackgroundBlock)
                {
                    ((BackgroundBlock)blockComponent).IsDigged = true;
                } else if (blockComponent is DiggableBlock)
                {
                    var groundBlock = (DiggableBlock)blockComponent;
                    // Only the first rock among the children is kept, and it selects the rock
                    // effects.
                    if (obstacleBlock == null && groundBlock is RockBlock)
                    {
                        obstacleBlock = (RockBlock)groundBlock;
                    }

                    // Only blocks already flagged digged get the direction and are animated. If
                    // none are flagged, the move is a walk.
                    if (groundBlock.IsDigged)
                    {
                        groundBlock.DiggingDirection = direction;
                        blocksToDig.Add(groundBlock);
                    }
                }
            }

            if (blocksToDig.Count == 0)
            {
                yield return StartCoroutine(Walk(blockGroup, direction, moveObjects));
            }
            else
            {
                yield return StartCoroutine(DigThrough(blockGroup, direction, blocksToDig, obstacleBlock, moveObjects));
            }

            this.isDigging = false;
        }

        private IEnumerator DigThrough(Transform blockGroup, DigStep direction, IList<DiggableBlock> blocksToDig,
            SpriteBlock obstacleBlock, bool moveObjects = true)
        {
            // Down increments the row and Left decrements the column. For example, center (3,5)
            // dug Right becomes (3,6).
            switch (direction)
            {
                case DigStep.Down:
                    ground.Center = new BlockGrid.Coordinate(ground.Center.row + 1, ground.Center.column);
                    digDepthCounter++;
                    break;
                case DigStep.Left:
                    ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column - 1);
                    break;
                case DigStep.Right:
                    ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column + 1);
                    break;
            }

            Vector3 positionOffset = GetWorldCoordinateOffset(direction);

            // The sound and avatar coroutines run alongside the step tween. They are awaited after
            // it, so the method ends when the slowest one finishes.
            var routines = new List<Coroutine>();
            if (obstacleBlock == null)
            {
                routines.Add(StartCoroutine(sounds.PlayDirtDiggingSound(diggingDuration)));
                routines.Add(StartCoroutine(avatar.DigDirt(direction, diggingDuration, positionOffset.magnitude)));
            } else
            {
                routines.Add(StartCoroutine(sounds.PlayRockDiggingSound(diggingDuration)));
                routines.Add(StartCoroutine(avatar.DigRock(blockGroup, direction, diggingDuration, positionOffset.magnitude, obstacleBlock.CurrentRenderer.color)));
            }
            yield return StartCoroutine(ProcessDiggingSteps(blocksToDig, positionOffset, diggingDuration, moveObjects));
            foreach (var routine in routines)
            {
                yield return routine;
            }
            //hide the background objects once digging has gone deeper than the first row
            if (direction == DigStep.Down && digDepthCounter > 1 && backgroundObjects[0].activeSelf==true){
                // Reached from the second Down dig on. Checking only the first object's active
                // flag stops this from repeating once the objects are hidden.
                for (int i = 0; i<backgroundObjects.Length; ++i){
                    backgroundObjects[i].SetActive(false);
                }

            }
        }


        public IEnumerator Walk(Transform blockGroup, DigStep direction, bool moveObjects = true)
        {
            this.isWalking = true;

            var block = ground.GetBlock<BackgroundBlock>(blockGroup);
            if (!block.IsDigged)
            {
                throw new InvalidOperationException("Unable to walk through a wall!");
            }

            // Down is rejected here. Left and Right shift the column by one, matching DigThrough.
            switch (direction)
            {
                case DigStep.Down:
                    throw new InvalidOperationException("Cannot walk downwards!");
                case DigStep.Left:
                    ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column - 1);
                    break;
                case DigStep.Right:
                    ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column + 1);
                    break;
            }

            // The avatar walk runs in parallel and is awaited after the scenery tween.
            Coroutine walkingRoutine = StartCoroutine(avatar.Walk(direction, walkingDuration));

            var positionOffset = GetWorldCoordinateOffset(direction);

            yield return StartCoroutine(ProcessDiggingSteps(null, positionOffset, walkingDuration, moveObjects));
            yield return walkingRoutine;
            this.isWalking = false;
        }

        private IEnumerator ProcessDiggingSteps(IList<DiggableBlock> blocksToDig, Vector3 positionOffset,
            float duration, bool moveObjects)
        {
            // Positions are captured once, so each tween step lerps from the same start rather
            // than compounding.
            var startingPositions = new Dictionary<Transform, Vector3>();

            foreach(var block in movableObjects)
            {
                // A transform listed twice in movableObjects makes Add throw.
                startingPositions.Add(block, block.position);
            }

            // The step value drives both dig progress and a Lerp from each start to start plus
            // offset. For example, with offset (2,0,0) and step 0.5, each object sits 1 unit right
            // of its start.
            Action<Transform, float> stepHandler = (Transform trans, float step) =>
            {
                if (blocksToDig != null)
                {
                    for (int i = 0; i < blocksToDig.Count; i++)
                {
                    blocksToDig[i].DiggingProgress = step;
                }
                }
                if (moveObjects)
                {
                    foreach (var block in movableObjects)
                {
                    var start = startingPositions[block];
                    var end = start + positionOffset;
                    block.position = Vector3.Lerp(start, end, step);
                }
                }
            };

            // The tween is tied to this transform. Polling its id each frame keeps the coroutine
            // alive until the tween ends.
            var diggingStep =
                GoKitLite.instance.customAction(this.transform, duration, stepHandler).getId();
            while (GoKitLite.instance.isTweenActive(diggingStep))
            {
                yield return null;
            }
        }
    }
}
