/*
 * Moves this object to the target's position over moveTime seconds with GoKitLite, then activates
 * the pointer when the tween completes.
 */
using Prime31.GoKitLite;
using UnityEngine;

public class TutorialSelection : MonoBehaviour
{
    public Transform target;
    public float moveTime;
    public GameObject pointer;

    void Start()
    {
        GoKitLite.instance.positionTo(transform, moveTime, target.position, false)
            .setCompletionHandler((trans) =>
            {
            pointer.SetActive(true);
            });
    }
}
