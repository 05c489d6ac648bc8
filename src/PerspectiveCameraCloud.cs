/*
 * Moves sprite clouds horizontally across a perspective camera's view and respawns them at the
 * screen edge after they leave it. The system component creates the clouds under itself, sets each
 * one's viewport height band and sprite, then calls InitCloud. Each cloud then picks a random
 * size, opacity, speed and facing. It places itself at a random viewport position, at the distance
 * between the camera and the system object. Update moves it along world X; once the cloud is off
 * screen and has moved for over two seconds, it is re-initialised entering from the side it
 * travels away from.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class PerspectiveCameraCloud : MonoBehaviour
{
    private Camera renderingCamera;
    private float minCloudY;
    private float maxCloudY=1f;
    private SpriteRenderer spriteRenderer;
    private float movedTime;

    public float Speed { get; set; }

    private float speedMul;

    private CloudSystem.WindDirection windDirection;

    private float cloudSize;

    public float MinCloudY
    {
        get { return minCloudY; }
        // Heights are viewport fractions clamped to 0..1, where 0 is the bottom of the view and 1
        // the top.
        set { minCloudY = Mathf.Clamp01(value); }
    }

    
    public float MaxCloudY
    {
        get { return maxCloudY; }
        set { maxCloudY = Mathf.Clamp01(value); }
    }

    float RandomYPos()
    {

        return Random.Range(MinCloudY, MaxCloudY);
    }

    /// <summary>
    /// Call this after MinCloudY and MaxCloudY are set, since placement reads them.
    /// </summary>
    public void InitCloud(CloudSystem.WindDirection windDirection, float speedMul, float cloudSize)
    {
        this.windDirection = windDirection;
        this.speedMul = speedMul;
        this.cloudSize = cloudSize;
        Init(false);
    }

    private void Init(bool startFromEdge)
    {
        // Scale also multiplies speed below, so smaller clouds drift slower. Scale 0.8 gives 0.008
        // to 0.04 units per second before speedMul.
        float scale = Random.Range(0.75f, 1f);
        transform.localScale = Vector3.one * scale * cloudSize;
        float opacity = Random.Range(0.9f, 1f);
        spriteRenderer = GetComponent<SpriteRenderer>();
        Color c = spriteRenderer.color;
        c.a *= opacity;
        spriteRenderer.color = c;

        // random speed
        Speed = Random.Range(0.01f, 0.05f) * scale;
        switch (windDirection)
        {
            // Mixed, or Random if passed directly, gives each cloud its own direction, rolled
            // again on every respawn.
            default:
                Speed *= RandRange.RandBool() ? -1 : 1;
                break;
            case CloudSystem.WindDirection.Left:
                Speed *= -1;
                break;
            case CloudSystem.WindDirection.Right:
                //ok
                break;
        }
        Speed *= speedMul;
        // Turning 180 degrees about Y mirrors the sprite without changing its direction of travel,
        // which is applied along world X.
        gameObject.transform.eulerAngles = new Vector3(0, RandRange.RandBool() ? 180 : 0, 0);

        // 3d version
        renderingCamera = gameObject.RenderingCameras(true)[0];

        // cloud distance from camera
        float distance = (transform.parent.position - renderingCamera.transform.position).magnitude;
        float viewportX;
        // A respawned cloud enters on the side it moves away from: with negative speed it starts
        // at viewport X 1, otherwise at 0.
        if (startFromEdge)
        {
            if (Speed < 0)
            {
                viewportX = 1;
            }
            else
            {
                viewportX = 0;
            }
        }
        else
        {
            viewportX = Random.Range(0f, 1f);

        }

        float viewportY = RandomYPos();
        Vector3 pos = renderingCamera.ViewportToWorldPoint(new Vector3(viewportX, viewportY, distance));
        // Shifting by half the sprite width puts the cloud just outside the view, so it slides in.
        if (startFromEdge)
        {
            float cloudHalfWidth = spriteRenderer.bounds.size.x*.5f;
            if (Speed<0)
            {
                pos += new Vector3(cloudHalfWidth, 0, 0);
            }
            else
            {
                pos -= new Vector3(cloudHalfWidth, 0, 0);
            }
        }
        transform.position = pos;
        // Resetting the timer gives the cloud two seconds to come into view before it can be
        // recycled again.
        movedTime = 0;
    }

    void Update()
    {
        movedTime += Time.deltaTime;
        transform.position += new Vector3(Speed * Time.deltaTime, 0, 0);
        // isVisible is true while any camera renders the sprite, which in the editor includes the
        // scene view.
        if (!spriteRenderer.isVisible && movedTime > 2f)
        {
            Init(true);
        }
    }
}

/// <summary>
/// Creates the clouds at start, like CloudSystem, but also passes a size factor to each cloud.
/// </summary>
public class PerspectiveCameraCloudSystem : MonoBehaviour
{
    public GameObject cloudPrefab;
    public Sprite[] cloudSprites;
    public int numberOfClouds = 7;
    [Range(0, 1)] public float cloudLevelMin;
    [Range(0, 1)] public float cloudLevelMax = 1f;
    public CloudSystem.WindDirection windDirection;
    public float cloudSpeedMul = 1f;
    public float cloudSize = 1f;

    private void Start()
    {
        if (cloudPrefab != null && cloudSprites != null && cloudSprites.Length > 0)
        {
            CloudSystem.WindDirection windDir = windDirection;
            // Random is resolved once here, so all clouds share one direction; Mixed lets each
            // cloud pick its own.
            if (windDir == CloudSystem.WindDirection.Random)
            {
                windDir = RandRange.RandBool() ? CloudSystem.WindDirection.Left : CloudSystem.WindDirection.Right;
            }
            for (int i = 0; i < numberOfClouds; i++)
            {
                GameObject c = Object.Instantiate(cloudPrefab);
                c.transform.parent = transform;
                var cloud = c.GetComponent<PerspectiveCameraCloud>();
                cloud.MinCloudY = cloudLevelMin;
                cloud.MaxCloudY = cloudLevelMax;
                c.GetComponent<SpriteRenderer>().sprite = cloudSprites[i % cloudSprites.Length];
                cloud.InitCloud(windDir, cloudSpeedMul, cloudSize);
            }
        }
    }
}
