/*
 * A waypoint position, plus the distance within which the car counts it as reached.
 */
using System;
using UnityEngine;

[Serializable]
public class CarNavigationPoint
{
    public Vector3 position = Vector3.zero;
    public float radius = 0.25f;
}
