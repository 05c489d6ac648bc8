/*
 * Once enabled, moves its object in a straight line from start to end over moveTime seconds, then
 * disables itself and invokes finishedListener. Start, end and moveTime must be set before
 * enabling.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ingame.flashlight
{
  public class MoveLightTarget : MonoBehaviour
  {
    public Vector3 start;
    public Vector3 end;
    private Vector3 velocity;
    public float moveTime = 3f;

    public UnityEvent finishedListener = new UnityEvent();

    void OnEnable()
    {
      transform.position = start;
      velocity = (end - start) / moveTime;
    }

    void LateUpdate()
    {
      transform.position += velocity * Time.deltaTime;
      moveTime -= Time.deltaTime;
      if (moveTime <= 0)
      {
        enabled = false;
        finishedListener.Invoke();
      }
    }
  }
}
