/*
 * Forces the Canvas on this object to use its own sorting order, set once in Awake.
 */
using UnityEngine;

public class CanvasRenderOrderSetter : MonoBehaviour
{
    void Awake()
    {
        var c = this.GetComponent<Canvas>();
        c.overrideSorting = true;
    }
}
