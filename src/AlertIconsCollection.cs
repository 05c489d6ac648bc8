/*
 * Holds the four alert icon entries, one per alert level.
 */
using UnityEngine;

[CreateAssetMenu]
public class AlertIconsCollection : ScriptableObject {
    public AlertIconInfo highAlert;
    public AlertIconInfo mediumAlert;
    public AlertIconInfo lowAlert;
    public AlertIconInfo noAlert;
}
