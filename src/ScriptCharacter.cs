/*
 * Drives a cutscene character's face made of named child objects. Expression changes are applied
 * as deltas to the mouth, eyes and eyebrows on entry and undone on exit. A timer in Update starts
 * a short blink coroutine. Irises are moved each frame toward a target, a direction or the mouse
 * once the eyes are activated. Start must run before blinking, expressions or eye tracking,
 * because it fills the two-element eye array that all of them iterate.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class forms a base for cutscene characters.
/// It holds code whose use isn't exclusive to a character
/// or role (speaker, bystander, main character,...).
/// </summary>
public class ScriptCharacter : MonoBehaviour
{
    [System.Serializable]
    public class BodyPartTextures
    {
        public string bodyPartName;
        public Texture2D front;
        public Texture2D side;
    }

    /// <summary>
    /// Each entry is matched to the first child transform with the same name when front or side
    /// textures are applied.
    /// </summary>
    public BodyPartTextures[] textures;

    private FacialExpressions m_face;
    /// <summary>
    /// Seconds until the next blink. It is reset to a random value between blinkRateMin and
    /// blinkRateMax whenever it drops below zero.
    /// </summary>
    private float blinkTimeLeft;
    /// <summary>
    /// Determines if the character should randomly blink.
    /// Default value = true.
    /// </summary>
    public bool blinking = true;
    public float blinkRateMin = 3.0f;
    public float blinkRateMax = 5.0f;
    private GameObject[] eyes;
    private Transform lookTarget;
    private Vector3 lookDirection = Vector3.zero;
    private bool eyesActive;
    /// <summary>
    /// Distance in world units from the eye's centre to the iris. Some ActivateEyes overloads
    /// replace it; others keep the last value.
    /// </summary>
    private float irisTravelDistance = 0.015f;

    /// <summary>
    /// Cached 0.1 second wait shared by every blink, created in Start.
    /// </summary>
    private WaitForSeconds waitFor;


    public enum FacialExpressions
    {
        FACE_NORMAL,
        FACE_SHOCKED,
        FACE_SURPRISED,
        FACE_SAD,
        FACE_BAFFLED
    }
    /// <summary>
    /// A negative local y scale on the Mouth child counts as inverted. The setter flips the sign
    /// only when the state differs, so setting the same value twice leaves the mouth unchanged.
    /// </summary>
    private bool InvertedMouth
    {
        get
        {
            return GetChild("Mouth").transform.localScale.y < 0f;
        }
        set
        {
            if (value != InvertedMouth)
            {
                var m = GetChild("Mouth").transform;
                m.localScale = new Vector3(m.localScale.x, m.localScale.y * -1f, m.localScale.z);
            }
        }
    }

    public FacialExpressions Face
    {
        get
        {
            return m_face;
        }
        // Each expression's changes are applied relative to the current pose, with m_face still
        // holding the old value while the blocks run. Every block checks both old and new values,
        // so it applies its change on entry and the reverse on exit, and m_face is updated last.
        set
        {
            if (value != m_face)
            {
                if (value == FacialExpressions.FACE_SHOCKED || m_face == FacialExpressions.FACE_SHOCKED)
                {
                    var inverseShock = (m_face == FacialExpressions.FACE_SHOCKED);
                    // Entering shock multiplies the eye scale by 1.25 and the iris scale by 0.5;
                    // leaving multiplies by 0.8 and 2. Because 1.25 × 0.8 = 1 and 0.5 × 2 = 1, the
                    // eyes return to their original size.
                    var scale = inverseShock ? 0.8f : 1.25f;
                    var subScale = inverseShock ? 2f : (1f / 2f);

                    foreach (var e in eyes)
                    {
                        e.transform.parent.localScale *= scale;
                        e.transform.localScale *= subScale;
                    }

                    InvertedMouth = !inverseShock;
                }

                if (value == FacialExpressions.FACE_SURPRISED || m_face == FacialExpressions.FACE_SURPRISED)
                {
                    var inverseSurprise = (value == FacialExpressions.FACE_SURPRISED);
                    var m = GetChild("Mouth").transform;
                    // Entering surprise stretches the mouth's y scale by 5/3.5 (about 1.43);
                    // leaving multiplies by 3.5/5. Multiplying keeps the sign, so an inverted
                    // mouth stays inverted.
                    m.localScale = new Vector3(m.localScale.x, m.localScale.y * (inverseSurprise ? 5f / 3.5f : 3.5f / 5f), m.localScale.z);

                    var up = Vector3.up * (inverseSurprise ? 0.1f : -0.1f);
                    GetChild("EyebrowLeft").transform.localPosition += up;
                    GetChild("EyebrowRight").transform.localPosition += up;
                }

                if (value == FacialExpressions.FACE_BAFFLED || m_face == FacialExpressions.FACE_BAFFLED)
                {
                    // This moves eyebrows in world space rather than local space: up 0.05 when
                    // entering baffled and down 0.05 when leaving. The mouth's x scale is halved
                    // on entry and doubled on exit.
                    var down = (m_face == FacialExpressions.FACE_BAFFLED ? Vector3.down : Vector3.up) * 0.05f;
                    var eyebrows = GetComponentsInChildren<Transform>().Where(x => x.name.StartsWith("Eyebrow")).ToArray();
                    foreach (var eyebrow in eyebrows)
                    {
                        eyebrow.position += down;
                    }

                    var m = GetChild("Mouth").transform;
                    var invert = m_face == FacialExpressions.FACE_BAFFLED ? 2f : (1f / 2f);
                    m.localScale = new Vector3(m.transform.localScale.x * invert, m.transform.localScale.y, m.transform.localScale.z);
                }

                if (value == FacialExpressions.FACE_SAD || m_face == FacialExpressions.FACE_SAD)
                {
                    // This block runs after the shock block, so when both apply, this assignment
                    // decides whether the mouth ends up flipped.
                    InvertedMouth = value == FacialExpressions.FACE_SAD;
                }

                m_face = value;
            }
        }
    }


    void Start()
    {
        waitFor = new WaitForSeconds(0.1f);
        eyes = new GameObject[2];
        int i = 0;
        var transforms = GetComponentsInChildren<Transform>();
        // Every child named IrisLeft or IrisRight is stored in the eye array in hierarchy order.
        // The blink and expression code uses each iris's parent as the eye around it.
        foreach (var t in transforms)
        {
            if (t.name == "IrisLeft" || t.name == "IrisRight")
            {
                eyes[i] = t.gameObject;
                ++i;
                t.parent.gameObject.Wrap();
            }
        }

        blinkTimeLeft = Random.Range(blinkRateMin, blinkRateMax);
    }

    void Update()
    {
        if (eyesActive)
        {
            UpdateEyes();
        }

        if (blinking)
        {
            blinkTimeLeft -= Time.deltaTime;
            if (blinkTimeLeft < 0)
            {
                blinkTimeLeft = Random.Range(blinkRateMin, blinkRateMax);
                StartCoroutine(Blink());
            }
        }
    }

    /// <summary>
    /// Hides both irises and their parent eyes for 0.1 seconds, then shows them again. Update has
    /// already reset the timer, so blinks keep firing while blinking stays true.
    /// </summary>
    IEnumerator Blink()
    {
        foreach (var e in eyes)
        {
            e.transform.parent.GetComponent<Renderer>().enabled = false;
            e.GetComponent<Renderer>().enabled = false;
        }
        yield return waitFor;
        foreach (var e in eyes)
        {
            e.transform.parent.GetComponent<Renderer>().enabled = true;
            e.GetComponent<Renderer>().enabled = true;
        }
    }

    private void SetFrontTextures()
    {
        var transforms = GetComponentsInChildren<Transform>();

        // For each texture entry, only the first matching child is changed; break stops the inner
        // search there.
        for (int i = 0; i < textures.Length; i++)
        {
            for (int j = 0; j < transforms.Length; j++)
            {
                if (transforms[j].name == textures[i].bodyPartName)
                {
                    transforms[j].GetComponent<Renderer>().material.mainTexture = textures[i].front;
                    break;
                }
            }
        }
    }

    private void SetSideTextures()
    {
        var transforms = GetComponentsInChildren<Transform>();

        for (int i = 0; i < textures.Length; i++)
        {
            for (int j = 0; j < transforms.Length; j++)
            {
                if (transforms[j].name == textures[i].bodyPartName)
                {
                    transforms[j].GetComponent<Renderer>().material.mainTexture = textures[i].side;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gets the child by name
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="childName">Child name.</param>
    public GameObject GetChild(string childName)
    {
        // GetComponentsInChildren includes this object itself, so its own name can match. The
        // first match in hierarchy order is returned. When nothing matches, a message is logged
        // and null is returned, and callers such as InvertedMouth then dereference null.
        var transforms = GetComponentsInChildren<Transform>();

        foreach (var t in transforms)
        {
            if (t.name == childName)
            {
                return t.gameObject;
            }
        }
        Debug.Log("Could not find child by the name " + childName + ".");
        return null;
    }

    public void AnimationSide(string animationName, int direction, float speed)
    {
        // Switches to side textures, then forces the root's x scale to a constant -1 for a
        // negative direction or 1 otherwise, mirroring the character. The curve spans the length
        // of the component's default clip, is written into the named clip, and playback stops
        // every other animation.
        SetSideTextures();
        GetComponent<Animation>()[animationName].speed = speed;

        AnimationCurve curve;
        if (direction < 0)
        {
            curve = AnimationCurve.Linear(0f, -1, GetComponent<Animation>().clip.length, -1f);
        }
        else
        {
            curve = AnimationCurve.Linear(0f, 1, GetComponent<Animation>().clip.length, 1f);
        }
        GetComponent<Animation>()[animationName].clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curve);
        GetComponent<Animation>().Play(animationName, PlayMode.StopAll);
    }

    public void StopAnimation()
    {
        GetComponent<Animation>().Stop();
    }

    public void ActivateEyes(Transform target, float irisTravelDistance)
    {
        this.irisTravelDistance = irisTravelDistance;
        lookTarget = target;
        lookDirection = Vector3.zero;
        eyesActive = true;
    }

    /// <summary>
    /// Keeps whatever irisTravelDistance was set previously.
    /// </summary>
    public void ActivateEyes(Transform target)
    {
        lookTarget = target;
        lookDirection = Vector3.zero;
        eyesActive = true;
    }

    /// <summary>
    /// Any negative distance, including the default -1, keeps the current distance. Clearing
    /// lookTarget is required, because UpdateEyes gives a target priority over a direction.
    /// </summary>
    public void ActivateEyes(Vector3 direction, float irisTravelDistance = -1)
    {
        if (irisTravelDistance >= 0)
        {
            this.irisTravelDistance = irisTravelDistance;
        }
        lookTarget = null;
        lookDirection = direction;
        eyesActive = true;
    }

    public void DeactivateEyes()
    {
        eyesActive = false;
        lookTarget = null;
    }

    public void DeactivateEyes(bool centerIrises)
    {
        eyesActive = false;
        lookTarget = null;
        if (centerIrises)
        {
            // Centres the irises at the same 0.01 forward offset UpdateEyes uses, so they stay
            // drawn in front of the eye.
            GetChild("IrisLeft").transform.localPosition = Vector3.back * 0.01f;
            GetChild("IrisRight").transform.localPosition = Vector3.back * 0.01f;
        }
    }

    private void UpdateEyes()
    {
        int i = 0;
        foreach (var e in eyes)
        {
            Vector3 e2T;
            // Priority order: the target transform, then a non-zero direction, then the mouse
            // position in world space from the main camera.
            if (lookTarget != null)
            {
                e2T = lookTarget.transform.position;
            }
            else if (lookDirection != Vector3.zero)
            {
                e2T = e.transform.position + lookDirection;
            }
            else
            {
                e2T = Camera.main.MouseToWorldPoint();
            }
            // z is zeroed so the iris moves only in the face plane. For example, a target 3 right
            // and 4 up normalizes to (0.6, 0.8); with the default 0.015 distance the iris sits at
            // (0.009, 0.012) from the eye centre. A zero offset normalizes to zero and leaves the
            // iris centred.
            var e2T2D = (e2T - e.transform.position);
            e2T2D.z = 0;
            e.transform.position = e.transform.parent.position + e2T2D.normalized * irisTravelDistance + (Vector3.back * 0.01f);
            i++;
        }
    }
}
