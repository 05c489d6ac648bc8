/*
 * Marks where a wisp should hover, as an offset point and a radius, drawn as a yellow wire sphere
 * when selected.
 */
using UnityEngine;

public class WispTarget : MonoBehaviour {

    public Vector3 positionOffset;

    public float wispHoverMinDistance = 0.2f;
    public float wispHoverMaxDistance = 0.25f;

    #region Editor

    void OnDrawGizmosSelected() {

        Gizmos.color = Color.yellow;

        Gizmos.DrawWireSphere(transform.position + positionOffset, wispHoverMaxDistance);
    }

    #endregion
}
