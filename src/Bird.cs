/*
 * Moves its object by simple Euler steps: callers set speed and acceleration, then each Move call
 * caps the acceleration, adds it to speed and adds speed to the local position, both scaled by the
 * time step. Awake caches the transform that Move and the position methods use, so it must run
 * first.
 */
using UnityEngine;

public class Bird : MonoBehaviour {

  public Vector3 acceleration;
  public Vector3 speed;
  private GameObject _gameObject;
  private Transform myTransform;
  public void Awake() {
    myTransform = gameObject.transform;
    _gameObject = gameObject;
    _gameObject.name = "Bird";
  }

  public void SetSpeed(float speedX, float speedY) {
    speed = new Vector3(speedX, speedY, 0);
  }
  public void SetAcceleration(float accX, float accY) {
    acceleration = new Vector3(accX, accY, 0);
  }

  public void Move(float deltaTime) {
    float maxAcceleration = 0.033f;
    // Cap the acceleration on new values
    if(acceleration.sqrMagnitude > maxAcceleration * maxAcceleration) {
      // With the cap of 0.033, an acceleration of (0.06, 0.08), length 0.1, becomes (0.0198,
      // 0.0264). The stored field is overwritten, so the getters return the capped value.
      acceleration = acceleration.normalized * maxAcceleration;
    }

    // Set speed based on acceleration:
    speed = speed + acceleration * deltaTime;

    // Update the position based on speed:
    myTransform.localPosition += speed * deltaTime;
  }


  public float GetAccelerationY() {
    return acceleration.y;
  }
  public float GetAccelerationX() {
    return acceleration.x;
  }

  public float GetSpeedX() {
    return speed.x;
  }

  public float GetSpeedY() {
    return speed.y;
  }

  internal float GetPositionX() {
    return myTransform.localPosition.x;
  }

  internal float GetPositionY() {
    return myTransform.localPosition.y;
  }

  internal void SetPosition(float x, float y) {
    myTransform.localPosition = new Vector3(x, y, 0);
  }

}
