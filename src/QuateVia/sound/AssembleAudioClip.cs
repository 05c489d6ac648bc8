/*
 * Joins audio clips end to end into one new clip, with a silent gap of delayInSeconds between each
 * pair. It first checks that parts is non-empty, contains no nulls, and has one channel count and
 * one sample rate. It then sizes a single interleaved buffer for all samples plus the gaps, copies
 * each clip in at a moving cursor, and names the result after the parts joined by hyphens.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
 
namespace QuateVia.sound {
    public static class AssembleAudioClip {
	    public static AudioClip AssembleAudioClipFromParts(AudioClip[] parts, float delayInSeconds) {
		    int channels = CheckClipProperties(parts);
		    int sampleRate = parts[0].frequency;

		    int samples = 0;
		    foreach (AudioClip clip in parts) {
			    samples += clip.samples * clip.channels;
		    }

		    // The delay is counted in interleaved values. Example: 0.5 s at 44100 Hz in stereo
		    // gives 44100 values, which is 22050 frames of silence per gap.
		    int delaySamples = Mathf.RoundToInt(delayInSeconds * sampleRate * channels);
		    // Gaps go only between parts, so n parts need n - 1 of them.
		    int totalDelaySamples = delaySamples * (parts.Length - 1);
		    samples += totalDelaySamples;

		    // A new float array starts at zero, so the gaps are silent without any explicit
		    // writes.
		    float[] soundData = new float[samples];

		    int copyCursor = 0;
		    for (int i = 0; i < parts.Length; i++) {
			    AudioClip clip = parts[i];

			    int clipSamples = clip.samples * clip.channels;
			    float[] clipData = new float[clipSamples];
			    bool success = clip.GetData(clipData, 0);
			    // A clip whose data can't be read leaves zeros in its span, and the cursor still
			    // advances so later parts keep their positions.
			    if (!success) {
				    Debug.LogError("Unable to get samples from clip " + clip + "!", clip);
			    } else {
				    Array.Copy(clipData, 0, soundData, copyCursor, clipData.Length);
			    }

			    copyCursor += clipSamples;
			    if (i < parts.Length - 1 && delaySamples > 0) {
				    copyCursor += delaySamples;
			    }
		    }
    		
		    StringBuilder name = new StringBuilder();
		    for (int i = 0; i < parts.Length; i++) {
			    name.Append(parts[i].name);
			    if (i < parts.Length - 1) {
				    name.Append('-'); //hyphen
			    }
		    }

		    // The length is given in per-channel frames, not interleaved values; the name joins
		    // the parts with hyphens.
		    AudioClip audioClip = AudioClip.Create(name.ToString(), samples / channels, channels, parts[0].frequency, false);
		    if (audioClip == null) {
			    throw new Exception("Unable to create AudioClip from joined parts!");
		    }
    		
		    audioClip.SetData(soundData, 0);

		    return audioClip;
	    }

        /// <summary>
        /// Returns the shared channel count once all parts agree. The sets hold only distinct
        /// values, so a count other than 1 means the parts mismatch.
        /// </summary>
        private static int CheckClipProperties(AudioClip[] parts) {
			if (parts == null || parts.Length == 0) {
				throw new ArgumentNullException("parts", "No audio clips given!");
			}

			for (int i = 0; i < parts.Length; i++) {
				if (parts[i] == null) {
					throw new NullReferenceException("Null audio clip given!");
				}
			}

			HashSet<int> channelCounts = new HashSet<int>();
			HashSet<int> sampleRates = new HashSet<int>();

			foreach (AudioClip clip in parts) {
				channelCounts.Add(clip.channels);
				sampleRates.Add(clip.frequency);
			}

			if (channelCounts.Count != 1) {
				throw new ArgumentException("All audio clip parts need to have the same number of channels (mono or stereo)!", "parts");
			}

			if (sampleRates.Count != 1) {
				throw new ArgumentException("All audio clip parts need to have the same sample rate!", "parts");
			}

			int channels = parts[0].channels;
			return channels;
		}
    }
}
