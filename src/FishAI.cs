using UnityEngine;

public class FishAI : MonoBehaviour
{
    public Transform leader; //The leader fish we are following
    public Transform myGraphics; //The graphical part of the fish, used for mirroring the sprite

    private Transform myTransform;
    private float myRandom; //A random element in our speed
    private float sineMovement; //A random element in our movement
    private Vector3 targetPos; //The target position we are currently moving towards
    private float targetTimer;
    private FishSchool2 school;
    private Vector3 placeInSchool;
    private float followLeaderTimer;
    private bool followLeader;

    private void Start()
    {
        // A FishSchool2 must exist on this object or a parent, or Start throws.
        school = GetComponentInParent<FishSchool2>();
        myTransform = transform;

        // Set a random speed factor for this fish
        myRandom = Random.Range(0.8f, 1.2f);

        sineMovement = Random.Range(0, 100);

        if (Random.value < 0.5f)
            followLeader = true;

        float scale = Random.Range(school.scaleMin, school.scaleMax);
        myTransform.localScale = new Vector3(scale, scale, scale);

        // With the default scale range this offset is only 0.08 to 0.12 units, so followers stay
        // close to their leader.
        placeInSchool = new Vector3((Random.Range(school.scaleMin, school.scaleMax) * 20), (Random.Range(school.scaleMin, school.scaleMax) * 20), 0);

        // We set our target position, which is the school's transform.position plus some random stuff
        GenerateNewTargetPosition();
            
        // Randomize the start rotation a bit. (Doesn't really matter which way the fish is facing at the beginning, right??)
        myTransform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
        // The fish starts at its first target, inside the school's preferred area.
        myTransform.position = targetPos;
    }

    private void GenerateNewTargetPosition()
    {
        targetPos = school.transform.position + new Vector3(Random.Range(school.myPreferredXMin, school.myPreferredXMax), Random.Range(school.myPreferredYMin, school.myPreferredYMax), 0);
        targetTimer = Random.Range(5f, 10f);
    }

    void Update()
    {
        // The timer starts at zero, so the first frame flips followLeader, reversing the coin toss
        // made in Start.
        followLeaderTimer -= Time.deltaTime;
        if (followLeaderTimer < 0)
        {
            followLeader = !followLeader;
            if (followLeader)
                followLeaderTimer = Random.Range(3, 5);
            else
            {
                GenerateNewTargetPosition();
                followLeaderTimer = Random.Range(10, 25);
            }
        }

        // Calculate a turning factor from the school's turn speed, this fish's random factor
        // and a slowly varying sine term.
        float step =
            this.school.turnSpeed * this.myRandom * Time.deltaTime *
            (1f + 0.2f * Mathf.Sin(Time.time * 1f + this.sineMovement));

        if (leader != null && followLeader)
            targetPos = leader.position + placeInSchool;

        // Figure out the direction we want to turn
        Vector3 diff = this.myTransform.position - targetPos;
        // This replaces z with the fish's own z rather than a difference; z does not affect the
        // Atan2 angle below.
        diff.z = this.myTransform.position.z;

        if (leader == null || !followLeader)
        {
            this.targetTimer -= Time.deltaTime;

            // If we're close to the target position, or the timer ran out, we specify a new target 
            //(since this fish is at the position it should be...)
            if (diff.sqrMagnitude < 0.05f || this.targetTimer < 0)
                this.GenerateNewTargetPosition();
        }

        // Get the angle, and add some swimming motion (size 30)
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg + Mathf.Sin(Time.time * 1.8f + this.sineMovement) * 30;

        // Rotate a step in that direction
        float newAngle = Mathf.LerpAngle(this.myTransform.rotation.eulerAngles.z, angle, step);
        this.myTransform.rotation = Quaternion.AngleAxis(newAngle, Vector3.forward);

        

        // Flip the fish up/down if it's facing left/right
        if (newAngle < 90 || newAngle > 270)
        {
            Quaternion currentRot = this.myGraphics.localRotation;
            currentRot.eulerAngles = new Vector3(0, 180, 0);
            this.myGraphics.localRotation = currentRot;
        }
        else
        {
            Quaternion currentRot = this.myGraphics.localRotation;
            currentRot.eulerAngles = new Vector3(180, 180, 0);
            this.myGraphics.localRotation = currentRot;
        }

        // We go forwards...
        // The myRandom variable is used to give each individual fish a speed...
        // The sineMovement variable makes the fish move faster and then slower... Varying speed feels nice
        float moveStep = this.myRandom * this.school.moveSpeed * (1f + 0.4f * Mathf.Sin(Time.time * 1f + this.sineMovement)) * Time.deltaTime;

        // Move in the direction we face
        this.myTransform.position -= new Vector3(Mathf.Cos(newAngle * Mathf.Deg2Rad) * moveStep, Mathf.Sin(newAngle * Mathf.Deg2Rad) * moveStep, 0f);
    }
}
