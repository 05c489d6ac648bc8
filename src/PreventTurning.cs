/*
 * Pins the object's world rotation to its Start value, reapplied in LateUpdate after any turning
 * done in Update.
 */
using UnityEngine;

public class PreventTurning : MonoBehaviour 
{

    private Quaternion defaultRotation = Quaternion.identity;

	void Start () 
    {
        this.defaultRotation = this.transform.rotation;
	}
	
	// Update is called once per frame
	void LateUpdate () 
    {
        this.transform.rotation = this.defaultRotation;
	}
}
