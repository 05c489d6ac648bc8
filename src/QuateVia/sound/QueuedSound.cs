using UnityEngine;

namespace QuateVia.sound
{
    public class QueuedSound
    {
        /// <summary>
        /// Queues the sound with wait seconds. So basically there is wait seconds before queued sound will be actually played.
        /// </summary>
        public double timeBeforePlay = 0;

        public AudioClip clip;
        public SoundListener startedListener;
        public bool started = false;
        public SoundListener playedListener;

        /// <summary>
        /// Null both before the entry starts and when Play fails.
        /// </summary>
        public PlayingSound playingSound;

        /// <summary>
        /// The lower value, the higher the priority. 0-128 is highest, 256 is lowest.
        /// </summary>
        public int priority;

        public QueuedSound()
        {

        }
    }
}
