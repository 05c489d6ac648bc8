/*
 * AudioChannel pairs an AudioSource with a pause flag and an AudioParameters value describing how
 * it should be played. AudioParameters is a struct, so assigning or passing it makes a copy. Its
 * setters clamp volume to 0..1 and pan to -1..1 and keep delay and start position non-negative.
 * Pitch factor, target volume, independence and priority are stored as given.
 */
using UnityEngine;
using System;
 
namespace QuateVia.sound {
    //An audio channel that can play one audiosource
    //with the volume and pitch parameters
    public class AudioChannel{
        public AudioSource source;
        bool paused=false;

        /// <summary>
        /// Starts at full volume and normal pitch.
        /// </summary>
        public AudioParameters parameters = new AudioParameters(1.0f, 1.0f);

        public AudioChannel(AudioSource source){
            this.source=source;
        }

        public bool Paused{
            get{
                return paused;
            }
            set{
                paused=value;
            }
        }
    }

    public struct AudioParameters {
        bool looping;
        float freqFactor;
        float volume;
        float pan;
        int delay;
        long startPosition;
        float targetVolume;
        /*
        Determines if the volume variations are independent from
        the game audio
        */
        bool independent;

        public int priority;

        public AudioParameters(float vol, float pitch = 1f) {
	        volume = vol;
	        freqFactor = pitch;
	        startPosition = 0L;
	        pan = 0f;
	        delay = 0;
	        looping = false;
	        independent = false;
	        targetVolume = 0.0f;//the approached target volume
	        priority=128;//the default of unity
        }

        public bool Looping {
	        get {
		        return looping;
	        }
	        set {
		        looping = value;
	        }
        }

        public float FreqFactor {
	        get {
		        return freqFactor;
	        }
	        set {
		        freqFactor = value;
	        }
        }

        public float Volume {
	        get {
		        return volume;
	        }
	        set {
		        volume = Mathf.Clamp(value, 0f, 1f);
	        }
        }

        public float Pan {
	        get {
		        return pan;
	        }
	        set {
		        pan = Mathf.Clamp(value, -1f, 1f);
	        }
        }

        public int Delay {
	        get {
		        return delay;
	        }
	        set {
		        delay = Math.Max(value, 0);
	        }
        }

        public long StartPosition {
	        get {
		        return startPosition;
	        }
	        set {
		        startPosition = Math.Max(value, 0L);
	        }
        }

        public float TargetVolume{
            get{
                return targetVolume;
            }
            set{
                targetVolume=value;
            }
        }

        public bool Independent{
            get{
                return independent;
            }
            set{
                independent=value;
            }
        }

        /// <summary>
        /// Copies volume, pitch, delay, looping, pan, start position and priority. TargetVolume and
        /// Independent are not copied, so they take the constructor's values of 0 and false.
        /// </summary>
        public AudioParameters clone() {
	        // The object initializer runs after the constructor, overriding its defaults for the
	        // listed members.
	        return new AudioParameters(this.volume, this.FreqFactor) {
		        delay = this.delay,
		        Looping = this.Looping,
		        Pan = this.Pan,
		        startPosition = this.startPosition,
                priority=this.priority
	        };
        }
    }
}
