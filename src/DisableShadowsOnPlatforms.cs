using System.Collections.Generic;
using UnityEngine;

public class DisableShadowsOnPlatforms : MonoBehaviour
{
    /// <summary>
    /// How often FPS is checked when onlyWhenAvgFPSIsLow is enabled. Actually the check happens at arbitrary frame when
    /// the elapsed sum of deltaTime's passes the time in seconds set here. Not to be confused with avg FPS size in QualityMonitor.
    /// </summary>
    private const float CHECK_FPS_INTERVAL = 5;

    public List<RuntimePlatform> disableOnPlatforms = new List<RuntimePlatform>();

    [SerializeField][Tooltip("If true, disable shadows only when it's detected that the current scene runs low in FPS.")]
    private bool onlyWhenAvgFPSIsLow;

    
    private float timer;


    /// <summary>
    /// Does nothing on platforms outside the list. Without the FPS option, shadows go off at once;
    /// otherwise Update watches the frame rate.
    /// </summary>
    void Awake()
    {
        if (!this.disableOnPlatforms.Contains(Application.platform))
        {
            enabled = false;
            return;
        }

        if (!onlyWhenAvgFPSIsLow)
        {
            var light = this.GetComponent<Light>();
            // Assumes a Light on this same object; a missing Light throws here.
            light.shadows = LightShadows.None;
            enabled = false;
        }
        else
        {
            enabled = true;
        }
    }


    void Update()
    {
        // Uses unscaled time, so pausing via timeScale does not stop the checks.
        timer += Time.unscaledDeltaTime;

        //only check every CHECK_FPS_INTERVAL seconds if the average FPS is low
        if (timer >= CHECK_FPS_INTERVAL)
        {
            // Subtracting keeps the remainder, so checks stay about five seconds apart even when a
            // frame overshoots.
            timer -= CHECK_FPS_INTERVAL;

            // Below 25 average FPS, shadows are switched off once and monitoring stops for good.
            if (QualityMonitor.HasInstance && QualityMonitor.Instance.ComputeAverageFPS() < 25)
            {
                var light = GetComponent<Light>();
                light.shadows = LightShadows.None;

                enabled = false;
            }
        }
    }
}
