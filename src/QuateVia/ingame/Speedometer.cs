/*
 * Shows a value as a dial made of a rotating needle, an optional fill and optional text, coloured
 * from a gradient. Setting Value clamps it to the range and updates colour and text at once.
 * Update then eases a displayed value toward it with SmoothDamp, adds a small sine jitter, and
 * maps the result to the needle angle and fill amount. Awake starts the dial at minValue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ingame 
{
    public class Speedometer : MonoBehaviour
    {
        [Header("Needle")]
        [SerializeField] Transform needle = default;
        [SerializeField] Image needleImage = default;
        [SerializeField] Gradient needleGradient = default;

        [Header("Fill")]
        [SerializeField] Image meterFill = default;
        [SerializeField] bool colorizeNeedle = true;
        [SerializeField] bool colorizeFill = true;
        float meterFillAlpha;

        [Header("Text")]
        [SerializeField] TMP_Text valueText = default;
        [SerializeField] string valueTextFormat = "{0}";

        [Header("Settings")]
        public float minValue = 0;
        public float maxValue = 1;
        [SerializeField] [Range(0, 360)] float needleArcAngle = 180;
        [SerializeField] AnimationCurve meterFillRemap = AnimationCurve.Linear(0, 0, 1, 1);

        public bool animate = true;
        public bool jitter = true;

        [SerializeField] float animatedNeedleSmooth = 0.1f;

        float _value;
        float animatedValue;
        float animatedValueVelocity;
        float jitterTimer;

        [SerializeField] bool continuousColoring = true;

        public float Value {
            get => _value;
            set {
                _value = Mathf.Clamp(value, minValue, maxValue);
                // Colour and text use the unclamped input. InverseLerp clamps t itself, but
                // setting 120 on a 0..100 dial shows 120 while 100 is stored.
                float t = Mathf.InverseLerp(minValue, maxValue, value);
                Colorize(t);

                SetTextualValue(value);
            }
        }

        public Color NeedleColor => needleImage.color;

        private void Awake()
        {
            if (meterFill != null)
                meterFillAlpha = meterFill.color.a;

            Value = minValue;
            animatedValue = Value;
            // A random starting phase keeps several dials from wobbling in step.
            jitterTimer = Random.value * Mathf.PI;
        }

        void Update()
        {
            float value;

            if (animate) {
                animatedValue = Mathf.SmoothDamp(animatedValue, Value, ref animatedValueVelocity, animatedNeedleSmooth);
                value = animatedValue;
            } else {
                value = Value;
                animatedValue = value;
            }

            if (jitter) {
                // The phase advances by a random amount each frame, which makes the wobble
                // irregular. Its amplitude is 0.333% of the range, about ±0.33 on a 0..100 dial.
                jitterTimer += Time.deltaTime * Random.value * 3;
                value += (maxValue - minValue) * (Mathf.Sin(jitterTimer * 5) * 0.00333f);
            }

            float t = Mathf.InverseLerp(minValue, maxValue, value);

            if (meterFill != null) {
                meterFill.fillAmount = meterFillRemap.Evaluate(t);
            }

            if (continuousColoring)
                Colorize(t);

            // t = 0 puts the needle at plus half the arc and t = 1 at minus half; with a 180
            // degree arc it turns from 90 to -90 about Z. eulerAngles sets world rotation, so a
            // rotated parent does not offset it.
            float worldTo = needleArcAngle * 0.5f;
            float worldFrom = -needleArcAngle * 0.5f;
            float worldAngle = Mathf.Lerp(worldTo, worldFrom, t);
            needle.eulerAngles = new Vector3(0, 0, worldAngle);
        }

        public void SetTextualValue(float value)
        {
            if (valueText != null && !string.IsNullOrEmpty(valueTextFormat))
                valueText.SetText(valueTextFormat, value);
        }

        void Colorize(float t)
        {
            if (colorizeNeedle)
                needleImage.color = needleGradient.Evaluate(t);

            if (colorizeFill && meterFill != null) {
                // The fill takes the gradient colour but keeps the alpha it had at Awake.
                Color alpha = needleGradient.Evaluate(t);
                alpha.a = meterFillAlpha;
                meterFill.color = alpha;
            }
        }

    }
}
