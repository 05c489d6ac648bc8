using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Spawns projectiles from a shooting point toward random positions inside configured rectangular
/// areas, using target areas for hits and miss areas for misses. Shoot(bool) sorts the chosen areas
/// by distance from ShootingPoint, then draws random indexes and shoots at that area until a
/// projectile comes back. Each shot instantiates the prefab, optionally orients it, and passes the
/// start, target, flight duration and trajectory settings to its BaseProjectile. The static
/// ShootingAngle helpers compute launch angles for a given speed under Physics.gravity.
/// </summary>
public class Shooter : MonoBehaviour {

    public bool directFire = false;
    public GameObject projectile;
    [SerializeField] AnimationCurve trajectory;
    [SerializeField] bool adjustForElevation;

    [Header("Areas")]
    [SerializeField] public ShootingArea[] targetAreas;
    [SerializeField] public ShootingArea[] missAreas;

    public bool rotateProjectile = true;
    public float shootingVelocity = 12f;

    [Header("Projectile trajectory")]
    [SerializeField] float projectileFlightDuration = 2f;
    [SerializeField] float trajectoryHeightMultiplier = 1f;

    /// <summary>
    /// Stored in local space, so the shooting point moves and turns with the transform. The
    /// ShootingPoint setter converts a world point back into local space.
    /// </summary>
    public Vector3 relativeShootingPoint = new Vector3(0, 0, -3f);
    public Vector3 ShootingPoint {
        get
        {
            return transform.TransformPoint(relativeShootingPoint);
        }
        set
        {
            relativeShootingPoint = transform.InverseTransformPoint(value);
        }
    }
    
    public GameObject Shoot(bool miss)
    {
        ShootingArea[] areas = miss ? missAreas : targetAreas;
        // With no areas configured, control falls through to the warning and returns null.
        if (areas.Length > 0)
        {
            // Insertion sort into a linked list, nearest first, seeded with areas[0]. An area at
            // equal distance goes after the existing ones, so ties keep array order. For example,
            // distances 5, 2, 8 end up ordered 2, 5, 8.
            LinkedList<ShootingArea> sortedAreas = new LinkedList<ShootingArea>();

            sortedAreas.AddFirst(areas[0]);
            for (int i = 1; i < areas.Length; i++)
            {
                var area = areas[i];
                var dist = Vector3.Distance(ShootingPoint, area.Center);
                for (var it = sortedAreas.First; it != null; it = it.Next)
                {
                    var sortedArea = it.Value;
                    var s_dist = Vector3.Distance(ShootingPoint, sortedArea.Center);
                    if (dist < s_dist)
                    {
                        sortedAreas.AddBefore(it, area);
                        break;
                    }
                    else
                    {
                        if (it.Next == null)
                        {
                            // The iterator becomes the new last node, whose Next is null, so the
                            // scan ends right after appending.
                            it = sortedAreas.AddAfter(it, area);
                        }
                    }
                }
            }

            GameObject shotObj = null;
            int availableAreas = areas.Length;
            // availableAreas is replaced by a random index drawn from 0 up to its previous value,
            // so each retry can only pick a nearer or equal area in the sorted order. The loop
            // ends once a projectile is returned or index 0 has been tried.
            while (shotObj == null && availableAreas > 0)
            {
                availableAreas = RandRange.RandInt(0, availableAreas);
                var currentArea = GetNodeAt(sortedAreas, availableAreas).Value;
                // Shoot(area) returns null only when projectile is unset, so with a prefab
                // assigned the first draw decides.
                shotObj = Shoot(currentArea);
            }
            return shotObj;
        }
        Debug.LogWarning(name + " in " + transform.root.name + " is unable to shoot since the target areas are too far away");
        return null;
    }
    public static LinkedListNode<T> GetNodeAt<T>(LinkedList<T> list, int position)
    {
        // Walks forward position steps from the head. A position past the end gives null, and zero
        // or a negative position gives the first node.
        LinkedListNode<T> currentNode = list.First;

        for (int index = 0; index < position && currentNode != null; ++index)
        {
            currentNode = currentNode.Next;
        }
        return currentNode;
    }
    public GameObject Shoot(ShootingArea area)
    {
        var targetPos = area.RandomPosition();
        return Shoot(targetPos);
    }
    public GameObject Shoot(Vector3 targetPos)
    {
        if (projectile != null)
        {
            Vector3 from = ShootingPoint;
            Vector3 to = targetPos;
            var direction = (from - to).normalized;
            return ShootTowards(direction, targetPos);
        }
        return null;
    }
    public GameObject ShootTowards(Vector3 direction, Vector3 targetPos)
    {
        // A new instance is created on every call and returned to the caller. If no BaseProjectile
        // is found, the instance is placed but not launched.
        GameObject shotProjectile = Instantiate(projectile);
        shotProjectile.transform.position = ShootingPoint;
        if (rotateProjectile)
        {
            shotProjectile.transform.forward = direction;
        }

        var baseProjectile = shotProjectile.GetComponent<BaseProjectile>();
        if (baseProjectile == null)
        {
            Debug.LogWarning("Didn't find BaseProjectile based component!");
        }
        else
        {
            baseProjectile.ShootProjectile(ShootingPoint, targetPos, projectileFlightDuration, trajectory, trajectoryHeightMultiplier, adjustForElevation);
        }
        return shotProjectile;
    }

    /// <summary>
    /// Serializable so areas can be edited in the Inspector. area holds the rectangle centred on
    /// Center's x and y, z holds the depth, and rotation is applied only to random offsets around
    /// the centre.
    /// </summary>
    [Serializable]
    public class ShootingArea
    {
        public float z;
        public Rect area;
        public Quaternion rotation;
        public ShootingArea()
        {
            Initialize(Vector3.zero, 1f, 1f, Quaternion.identity);
        }
        public ShootingArea(Vector3 center, float width, float height)
        {
            Initialize(center, width, height, Quaternion.identity);
        }
        public ShootingArea(Vector3 center, float width, float height, Quaternion rotation)
        {
            Initialize(center, width, height, rotation);
        }
        public ShootingArea(ShootingArea other)
        {
            Initialize(other.Center, other.area.width, other.area.height, other.rotation);
        }
        public Vector3 Center
        {
            get
            {
                return new Vector3(area.center.x, area.center.y, z);
            }
            set
            {
                // Moves the rectangle without changing its size.
                area.center = new Vector2(value.x, value.y);
                z = value.z;
            }
        }
        void Initialize(Vector3 center, float width, float height, Quaternion rotation)
        {
            // Rect takes the lower-left corner, so the centre is shifted by half the size. A
            // centre of (2,3) with size 4x2 gives Rect(0,2,4,2).
            this.area = new Rect(center.x - width * .5f, center.y - height * .5f, width, height);
            this.rotation = rotation;
            this.z = center.z;
        }
        public Vector3 RandomPosition()
        {
            // Offsets are drawn in the unrotated rectangle and then rotated, so rotation turns the
            // area about its centre.
            float x = RandRange.RandFloat(-.5f * area.width, .5f * area.width);
            float y = RandRange.RandFloat(-.5f * area.height, .5f * area.height);
            // A zero offset returns Center, the same point the rotated formula would give.
            if (x == 0f && y == 0f)
            {
                return Center;
            }
            return rotation * new Vector3(x, y, 0f) + Center;
        }
    }

    public static float ShootingAngle(Vector3 from, Vector3 to, float velocity, bool useDirectAngle = false)
    {
        // The horizontal distance is measured with to lowered to from's height, and vDiff is the
        // height difference. For example, from (0,0,0) to (3,5,4) gives hDiff 5 and vDiff 5.
        return ShootingAngle(Vector3.Distance(new Vector3(to.x, from.y, to.z), from), to.y - from.y, velocity, useDirectAngle);
    }
    public static float ShootingAngle(float hDiff, float vDiff, float velocity, bool useDirectAngle = false)
    {
        float angle = float.NegativeInfinity;
        float angle2 = float.NegativeInfinity;
        float verticalDiff = vDiff;
        float horizontalDiff = hDiff;
        float vel2 = velocity * velocity;
        float acceleration = Physics.gravity.magnitude;
        // http://en.wikipedia.org/wiki/Trajectory_of_a_projectile#Angle_required_to_hit_coordinate_.28x.2Cy.29
        float underTheSqrRoot = (vel2 * vel2) - acceleration * (acceleration * horizontalDiff * horizontalDiff + 2 * verticalDiff * vel2);
        // for target to be reachable the value must be positive (non-negative)
        if (underTheSqrRoot >= 0f)
        {
            // Results are in radians from Mathf.Atan. For example, with velocity 10, g 9.81, hDiff
            // 10 and vDiff 0, the value under the root is about 376.4 and its root about 19.4,
            // giving about 0.883 rad (50.6°) and 0.688 rad (39.4°).
            angle = Mathf.Atan((vel2 + Mathf.Sqrt(underTheSqrRoot)) / (acceleration * horizontalDiff));
            angle2 = Mathf.Atan((vel2 - Mathf.Sqrt(underTheSqrRoot)) / (acceleration * horizontalDiff));

            // useDirectAngle picks the lower, flatter arc; otherwise the higher lob is returned.
            if (useDirectAngle)
                return Mathf.Min(angle, angle2);
            else
                return Mathf.Max(angle, angle2);
        }
        // An unreachable target (negative value under the root) yields negative infinity, which
        // callers need to check for.
        return float.NegativeInfinity;
    }
}
