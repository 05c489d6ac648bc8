/*
 * Turns this object every frame to face the assigned target.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
  public class LookAtTarget : MonoBehaviour
  {
    public Transform target;
    private void Update()
    {
      transform.LookAt(target);
    }
  }
}
