/*
 * A handle over one AudioChannel whose properties read and write that channel's AudioSource
 * directly. If the channel is reused for another sound, the handle reflects the new one.
 */
using UnityEngine;

namespace QuateVia.sound
{
    public class PlayingSound
    {
        AudioChannel channel;

        public PlayingSound(AudioChannel channel)
        {
            this.channel = channel;
        }
        public float volume
        {
            get { return channel.source.volume; }
            set { channel.source.volume = value; }
        }

        public string sourceName
        {
            get { return channel.source.clip.name; }
        }

        public bool isPlaying
        {
            // Returns false instead of throwing when the channel or its source is missing.
            get { return channel != null && channel.source != null ? channel.source.isPlaying : false; }
        }

        public void Stop()
        {
            // Clearing Paused stops SetPaused from resuming the channel and lets Update free it.
            channel.source.Stop();
            channel.Paused = false;
        }

        public double position
        {
            get { return channel.source.time; }
        }

        public bool looping
        {
            get { return channel.source.loop; }
            set { channel.source.loop = value; }
        }

        public float pitch
        {
            get { return channel.source.pitch; }
            set { channel.source.pitch = value; }
        }

        public float length
        {
            get { return channel.source.clip.length; }
        }

        public override string ToString()
        {
            return "[PlayingSound: Source=" + sourceName + ", Volume=" + volume + ", Pitch=" + pitch + ", Length=" + length + "]";
        }
    }
}
