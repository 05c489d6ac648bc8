using UnityEngine;

/// <summary>
/// Legacy script, stripped down and deprecated, is still needed since the scene will try to load it. 
/// </summary>
[ExecuteInEditMode]
public class ShoreLineGenerator : MonoBehaviour {
}
