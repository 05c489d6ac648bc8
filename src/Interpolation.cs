/*
 * Animates this object's position, local scale and rotation toward targets over a set duration,
 * timed by Time.time. The public methods record the start value, target, start time and duration
 * and pick an easing mode: linear, smoothstep or, for position only, spherical. Update evaluates
 * the chosen curve each frame with t = elapsed / duration. The mode flags are cleared once t
 * passes 1, but the moved and scaled flags stay set. A move can also follow a GameObject,
 * retargeting each frame until its duration ends.
 */
using UnityEngine;

public class Interpolation : MonoBehaviour {

    /// <summary>
    /// Start times default to -10, so at scene start elapsed / duration is already 10 for a 1
    /// second duration, and the end checks in Update treat every channel as finished.
    /// </summary>
    float movementStarted = -10;
    float movementDuration = 1.0f;

    float scalingStarted = -10;
    float scalingDuration = 1.0f;

    GameObject targetObject;
    Vector3 gameObjectOffset;
    Vector3 movingTo;
    Vector3 movingFrom;

    bool moved = false;

    Vector3 scalingFrom;
    Vector3 scalingTo;

    Vector3 rotatingFrom = Vector3.zero;
    Vector3 rotatingTo = Vector3.zero;
    float rotationStarted = -10;
    float rotationDuration = 1.0f;

    bool lerp = false;
    bool slerp = false;
    bool smoothstep = false;

    bool scaled = false;
    bool scalingLerp = false;
    bool scalingSmoothStep = false;

    bool rotated = false;
    bool rotationLerp = false;
    bool rotationSmoothStep = false;

        // Use this for initialization
	void Start () {
        gameObjectOffset = Vector3.zero;	
	}

    // Update is called once per frame
    void Update () {
        if (targetObject != null)
        {
            // The target follows the tracked object's current position plus offset. Once the
            // duration has passed, tracking is dropped and the offset reset.
            movingTo = targetObject.transform.position+gameObjectOffset;
            if (Time.time - movementStarted > movementDuration)
            {
                targetObject = null;
                gameObjectOffset = Vector3.zero;
            }
        }

	    if (moved)
        {
            if(lerp)
            {
                // Vector3.Lerp clamps t to 0..1. For example, a 0.5 second move started at 2.0
                // gives t = 1.2 at 2.6, so the object lands exactly on movingTo before the flag is
                // cleared below.
                transform.position = Vector3.Lerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            } else if(smoothstep){
                // Each axis eases separately with Mathf.SmoothStep, which clamps t and starts and
                // ends with zero slope.
                float x = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float y = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);
                float z = Mathf.SmoothStep(movingFrom.z, movingTo.z, (Time.time - movementStarted) / movementDuration);

                transform.position = new Vector3(x, y, z);
            } else if (slerp) {
                // Slerp treats both positions as vectors from the world origin, so the path arcs
                // around the origin rather than running straight.
                transform.position = Vector3.Slerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            }
        }

        if (scaled)
        {
            if(scalingLerp)
            {
                transform.localScale = Vector3.Lerp(scalingFrom, scalingTo, (Time.time - scalingStarted) / scalingDuration);
            } else if (scalingSmoothStep)
            {
                float x = Mathf.SmoothStep(scalingFrom.x, scalingTo.x, (Time.time - scalingStarted) / scalingDuration);
                float y = Mathf.SmoothStep(scalingFrom.y, scalingTo.y, (Time.time - scalingStarted) / scalingDuration);
                float z = Mathf.SmoothStep(scalingFrom.z, scalingTo.z, (Time.time - scalingStarted) / scalingDuration);

                transform.localScale = new Vector3(x, y, z);
            }
        }

        if (rotated)
        {
            if (rotationLerp)
            {
                // Angles are interpolated as plain degree values before conversion, so going from
                // 350 to 10 sweeps back through 180.
                transform.rotation = Quaternion.Euler(Vector3.Lerp(rotatingFrom, rotatingTo, (Time.time - rotationStarted) / rotationDuration));
            }
            else if (rotationSmoothStep)
            {
                float x = Mathf.SmoothStep(rotatingFrom.x, rotatingTo.x, (Time.time - rotationStarted) / rotationDuration);
                float y = Mathf.SmoothStep(rotatingFrom.y, rotatingTo.y, (Time.time - rotationStarted) / rotationDuration);
                float z = Mathf.SmoothStep(rotatingFrom.z, rotatingTo.z, (Time.time - rotationStarted) / rotationDuration);

                transform.rotation = Quaternion.Euler(new Vector3(x, y, z));
            }
        }

        // Only the easing flags are cleared when a duration elapses, so a new call just sets its
        // own mode flag.
        if ((Time.time - scalingStarted) / scalingDuration > 1.0f)
        {
            scalingSmoothStep = false;
            scalingLerp = false;
        }
        if((Time.time - movementStarted) / movementDuration > 1.0f)
        {
            lerp = false;
            slerp = false;
            smoothstep = false;
        }
        if((Time.time - rotationStarted) / rotationDuration > 1.0f)
        {
            rotationLerp = false;
            rotationSmoothStep = false;
        }
	}

    /// <summary>
    /// Freezes all three channels where they are; the transform keeps its current values.
    /// </summary>
    public void StopAll()
    {
        scalingSmoothStep = false;
        scalingLerp = false;

        lerp = false;
        slerp = false;
        smoothstep = false;

        rotationLerp = false;
        rotationSmoothStep = false;
    }

    /// <summary>
    /// Starts a linear move from the current position. Calling it mid-move restarts from wherever
    /// the object is now, with a fresh start time.
    /// </summary>
    public void Lerp(Vector3 target, float duration)
    {
        moved = true; 
        lerp = true;
        smoothstep = false;
        slerp = false;
        movementStarted = Time.time;
        movementDuration = duration; 
        movingTo = target;
        movingFrom = transform.position;
    }

    public void SmoothStep(Vector3 target, float duration)
    {
        moved = true;
        smoothstep = true;
        slerp = false;
        lerp = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }

    /// <summary>
    /// Aims at the object's position now; Update then keeps retargeting to it until the duration
    /// ends.
    /// </summary>
    public void SmoothStep(GameObject target, float duration)
    {
        targetObject = target;
        SmoothStep(target.transform.position, duration);
    }
    public void SmoothStep(GameObject target, float duration, Vector3 offset )
    {
        targetObject = target;
        gameObjectOffset = offset;
        SmoothStep(target.transform.position+offset, duration);
    }



    /// <summary>
    /// This is the linear scaling mode, starting from the current local scale.
    /// </summary>
    public void Scale(Vector3 target, float duration)
    {
        scaled = true;
        scalingLerp = true;
        scalingSmoothStep = false;

        scalingFrom = transform.localScale;
        scalingTo = target;
        scalingStarted = Time.time;
        scalingDuration = duration;
    }

    public void ScaleSmoothStep(Vector3 target, float duration)
    {
        scaled = true;
        scalingLerp = false;
        scalingSmoothStep = true;

        scalingFrom = transform.localScale;
        scalingTo = target;
        scalingStarted = Time.time;
        scalingDuration = duration;
    }


    /**
     * stop automatically moving objects gradually
     */
    public void StopMoving()
    {
        // Unlike StopAll, scaling and rotation keep running.
        lerp = false;
        slerp = false;
        smoothstep = false;
    }
}
