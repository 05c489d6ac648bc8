using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Shakes its object sideways once each time the component is enabled, then puts the object
    /// back where it was and disables itself, so enabling it again shakes again.
    /// </summary>
    public class Shake : MonoBehaviour
    {
        public float duration = 0.4f;
        public float displacement = 10f;
        public float shakeSpeed = 50f;

        private Vector3 originalPos;
        private float timer;

        private void OnEnable()
        {
            originalPos = transform.localPosition;
            timer = 0f;
        }

        private void Update()
        {
            timer += Time.unscaledDeltaTime;
            if (timer >= duration)
            {
                enabled = false;
                return;
            }
            // The swing fades out towards the end of the shake.
            float fade = 1f - timer / duration;
            transform.localPosition = originalPos + Vector3.right * (Mathf.Sin(timer * shakeSpeed) * displacement * fade);
        }

        private void OnDisable()
        {
            transform.localPosition = originalPos;
        }
    }
}
