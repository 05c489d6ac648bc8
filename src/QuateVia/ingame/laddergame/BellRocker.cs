/*
 * Swings the object about z like a pendulum. Awake puts it under a new wrapper object at the same
 * spot. Start sets the angle to 0 and the speed to -90 degrees per second. Each Update pushes the
 * angle back toward zero. OnDestroy moves the object back to the wrapper's parent.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame {
    public class BellRocker : MonoBehaviour
    {
        private GameObject wrapper;
        public float angleSpeed;

        private readonly float initAngle = 0f;
        private readonly float initSpeed = -90f;
        public float angleAcceleration = 180f;

        public void Start()
        {
            transform.eulerAngles = new Vector3(0f, 0f, initAngle);
            angleSpeed = initSpeed;
        }

        private void Awake()
        {
            wrapper = new GameObject("BellRocker");
            wrapper.transform.position = gameObject.transform.position;
            gameObject.transform.parent = wrapper.transform;
            gameObject.transform.localPosition = Vector3.zero;
        }

        private void OnDestroy()
        {
            gameObject.transform.parent = wrapper.transform.parent;
            gameObject.transform.position = wrapper.transform.position;
        }

        private void Update()
        {
            float angleDelta = Mathf.DeltaAngle(0, transform.eulerAngles.z);
            // The acceleration always points toward zero, so starting at 0 with -90 degrees per
            // second and 180 degrees per second squared, the bell reaches about -22.5 degrees
            // before it turns back.
            angleSpeed += ((angleDelta > 0) ? -1 : 1) * (angleAcceleration * Time.deltaTime);
            transform.eulerAngles = new Vector3(0f, 0f, angleDelta + (angleSpeed*Time.deltaTime));
        }
    }
}
