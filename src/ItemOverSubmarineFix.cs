/*
 * Pushes an object away from any 2D trigger it overlaps and otherwise eases it back to its
 * starting position. The colliding flag is cleared every FixedUpdate and set again by
 * OnTriggerStay2D, so it only stays true while the overlap persists.
 */
using UnityEngine;

public class ItemOverSubmarineFix : MonoBehaviour {
    private bool colliding = false;
    private Vector3 originalPosition;
    private Vector3 collisionPosition;
    private Vector3 velocity = Vector3.zero;

    // Use this for initialization
    void Start() {
        originalPosition = transform.position;
    }

    private void OnTriggerStay2D(Collider2D col) {
        colliding = true;
        collisionPosition = col.transform.position;
    }

    public void FixedUpdate() {
        colliding = false;
    }

    public void Update() {
        Vector3 targetPosition = originalPosition;
        if (colliding) {
            // The target is the collider's position mirrored through this object: a collider one
            // unit to the left gives a target one unit to the right.
            targetPosition = transform.position - (collisionPosition - transform.position);
        }
        // A smoothing time of 10 seconds makes the movement very gradual.
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, 10);
    }
}
