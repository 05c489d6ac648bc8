/*
 * Each frame reads 500 samples of channel 0 from the audio listener's output and sums their
 * absolute values as the amplitude. When that sum differs from the last reported value, it updates
 * Amplitude and raises AmplitudeChangedListener with the old and new sums.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

namespace QuateVia.sound {
	/// <summary>
	/// An utility class to monitor amplitude for animating lip-sync.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class AmplitudeMonitor : MonoBehaviour {

        public delegate void AmplitudeChanged(float previous, float current);
        public event AmplitudeChanged AmplitudeChangedListener;

        public float Amplitude { get; private set; }

		private float previousPackagedData = 0.0f;
		private const int details = 500;
		private float[] samples = new float[details];

		void Update() {
			AudioListener.GetOutputData(samples, 0);

			float amplitude = 0f;
			for (int i = 0; i < samples.Length; ++i) {
				// This is a sum rather than an average, so its scale depends on the 500-sample
				// buffer.
				amplitude += System.Math.Abs(samples[i]);
			}

			if (Mathf.Abs(previousPackagedData - amplitude) > Mathf.Epsilon) {
				Amplitude = amplitude;

                if (AmplitudeChangedListener != null) {
                    AmplitudeChangedListener(previousPackagedData, amplitude);
				}
				previousPackagedData = amplitude;
			}
		}
	}
}
