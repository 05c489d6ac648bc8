/*
 * On Start, moves this GameObject under the transform that FindTransformInChildren returns for
 * childTransformName beneath targetTransform. It keeps the object's world position, rotation and
 * scale. It does nothing if either setting is blank and logs a warning if no match is found.
 */
using UnityEngine;

/// <summary>
/// Reparents a gameobject into its GameObject parents' child.
/// </summary>
public class ReparentIntoChild : MonoBehaviour
{
    [Tooltip("Target transform under which this gameobject is moved")]
    public Transform targetTransform;
    [Tooltip("Child transform name under the target transform")]
    public string childTransformName;
    /// <summary>
    /// Runs once, so the move happens only at startup; later changes to the fields have no effect.
    /// </summary>
    private void Start()
    {
        if(targetTransform == null || string.IsNullOrEmpty(childTransformName)) {
            return;
        }

        var child = targetTransform.FindTransformInChildren(childTransformName);

        if(child != null) {
            gameObject.transform.SetParent(child, true);
        }
        else {
            Debug.LogWarning("Didn't find " + childTransformName + " in " + targetTransform.name);
        }        
    }
}
