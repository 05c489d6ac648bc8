using UnityEngine;

/// <summary>
/// Keeps the frame times of the last AVG_FPS_SIZE frames, so others can ask for the average frame
/// rate. The latest enabled instance is the one that Instance gives.
/// </summary>
public class QualityMonitor : MonoBehaviour
{
    /// <summary>
    /// How many frames the average FPS is taken over.
    /// </summary>
    private const int AVG_FPS_SIZE = 60;

    private static QualityMonitor instance;

    private readonly float[] frameTimes = new float[AVG_FPS_SIZE];
    private int frameCount;
    private int nextFrame;

    public static bool HasInstance
    {
        get { return instance != null; }
    }

    public static QualityMonitor Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void Update()
    {
        // Unscaled, so a paused game (timeScale 0) is still measured.
        frameTimes[nextFrame] = Time.unscaledDeltaTime;
        nextFrame = (nextFrame + 1) % AVG_FPS_SIZE;
        if (frameCount < AVG_FPS_SIZE)
            frameCount++;
    }

    /// <summary>
    /// Frames per second over the kept frames; 0 before any frame with a measurable time.
    /// </summary>
    public float ComputeAverageFPS()
    {
        float total = 0;
        for (int i = 0; i < frameCount; i++)
            total += frameTimes[i];
        if (total <= 0)
            return 0;
        return frameCount / total;
    }
}
