/*
 * Marks a rectangular area around an obstacle and varies its look. Start seeds a rotation parity
 * and a starting child, then calls ApplyVariantAndRotation. That method turns a transform about Y
 * and shows one listed child, moving the index on for the next call. GetObstacleArea and the
 * selection gizmo build the same rectangle from the two corner offsets.
 */
using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
    [SelectionBase]
    public class ClimbObstacle : MonoBehaviour
    {
        /// <summary>
        /// Offsets from transform.position; GetObstacleArea takes the top-left x and the
        /// bottom-right y as the minimum corner.
        /// </summary>
        public Vector2 areaTopLeft;
        public Vector2 areaBottomRight;

        [Space]
        [SerializeField]
        private Transform rotationTransform;
        public Rotation allowedRotation;
        /// <summary>
        /// Parity for AlternateFlip180, seeded with 0 or 1 because the integer Random.Range
        /// excludes its upper bound.
        /// </summary>
        private int rotIndex;

        [Space]
        [SerializeField]
        [Tooltip("If set, each of these child objects will be cycled as active in turn while others remain deactivated.")]
        private GameObject[] randomChildren;
        /// <summary>
        /// Child shown on the next apply; it stays 0 unless there are at least two children.
        /// </summary>
        private int activeChildIndex;


        private void Start()
        {
            rotIndex = Random.Range(0, 2);

            if (randomChildren.Length > 1) {
                activeChildIndex = Random.Range(0, randomChildren.Length);
            }

            if (rotationTransform == null) {
                rotationTransform = transform;
            }
            ApplyVariantAndRotation();
        }

        public Rect GetObstacleArea()
        {
            // Example: top-left (-1, 2) and bottom-right (1, 0) at position (5, 5) give a Rect
            // from (4, 5) to (6, 7); rotation and scale are ignored.
            Vector3 pos = transform.position;
            Vector3 tr = new Vector3(areaBottomRight.x, areaTopLeft.y);
            Vector3 bl = new Vector3(areaTopLeft.x, areaBottomRight.y);
            return Rect.MinMaxRect(bl.x + pos.x, bl.y + pos.y, tr.x + pos.x, tr.y + pos.y);
        }

        [ContextMenu("Apply variant and rotation")]
        public void ApplyVariantAndRotation()
        {
            switch (allowedRotation)
            {
                case Rotation.RandomFull:
                    rotationTransform.localEulerAngles = new Vector3(0f, 360f * Random.value, 0f);
                    break;

                case Rotation.AlternateFlip180:
                    // Increments, then tests parity: 0 becomes 1 and gives 0°, and the next call
                    // makes it 2 and gives 180°.
                    rotationTransform.localEulerAngles = new Vector3(0f, ((++rotIndex % 2) == 0 ? 180f : 0f), 0f);
                    break;
            }

            if (randomChildren.Length > 0)
            {
                for (int i =0; i < randomChildren.Length; ++i) {
                    randomChildren[i].SetActive(i == activeChildIndex);
                }

                // Wraps around: with 3 children and index 2, child 2 shows and the index returns
                // to 0.
                ++activeChildIndex;
                activeChildIndex %= randomChildren.Length;
            }
        }


        public enum Rotation
        {
            /// <summary>
            /// None leaves the rotation transform as it is.
            /// </summary>
            None,
            RandomFull,
            AlternateFlip180,
        }



        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Vector3 pos = transform.position;
            Vector3 tl = new Vector3(areaTopLeft.x, areaTopLeft.y);
            Vector3 tr = new Vector3(areaBottomRight.x, areaTopLeft.y);
            Vector3 br = new Vector3(areaBottomRight.x, areaBottomRight.y);
            Vector3 bl = new Vector3(areaTopLeft.x, areaBottomRight.y);
            Gizmos.DrawLine(tl + pos, tr + pos);
            Gizmos.DrawLine(tr + pos, br + pos);
            Gizmos.DrawLine(br + pos, bl + pos);
            Gizmos.DrawLine(bl + pos, tl + pos);
        }
    }
}
