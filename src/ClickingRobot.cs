/*
 * Once enabled, waits the optional delay and then keeps clicking a random clickable at random gaps
 * of up to half a second for as long as the component stays enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClickingRobot : Robot
{
    public float delay = 0;

    public void OnEnable()
    {
        StartCoroutine(RunRobot());
    }

    public IEnumerator RunRobot()
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        while (enabled)
        {
            ClickRandomClickable();
            // About one pass in ten adds a second click on the very next frame.
            if (UnityEngine.Random.Range(0f, 1f) < 0.1f)
            {
                yield return null;
                ClickRandomClickable();
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
        }
    }
}
