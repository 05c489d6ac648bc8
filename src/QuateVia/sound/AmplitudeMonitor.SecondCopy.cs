/*
 * Each frame, sums the absolute values of the audio listener's latest channel-0 output samples
 * into a loudness figure. When that sum differs from the last one stored, it updates Amplitude and
 * notifies subscribers with the old and new sums.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

namespace QuateVia.sound
{
    [RequireComponent(typeof(Image))]
    public class AmplitudeMonitor : MonoBehaviour
    {
        public delegate void AmplitudeChanged(float previous, float current);

        public event AmplitudeChanged AmplitudeChangedListener;
        public float Amplitude
        {
            get;
            private set;
        }

        const int details = 500;
        private float previousPackagedData = 0f;
        private float[] samples = new float[details];

        void Update()
        {
            AudioListener.GetOutputData(samples, 0);
            float sum = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                sum += Math.Abs(samples[i]);
            }

            // Frames whose sum matches the last stored one are skipped, so listeners are only
            // called on a real change.
            if (Mathf.Abs(previousPackagedData - sum) > Mathf.Epsilon)
            {
                Amplitude = sum;
                if (AmplitudeChangedListener != null)
                {
                    AmplitudeChangedListener(previousPackagedData, sum);
                }

                previousPackagedData = sum;
            }
        }
    }
}
