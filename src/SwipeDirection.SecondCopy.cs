using UnityEngine;
using UnityEngine.EventSystems;

// This is the enum to store the different directions we'll be detecting
public enum SwipeDirection
{
	/// <summary>
	/// DIAGONAL is 0, so a default value reads as diagonal.
	/// </summary>
	DIAGONAL = 0,
    UP,
    DOWN,
    LEFT,
    RIGHT
}
