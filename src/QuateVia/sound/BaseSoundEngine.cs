/*
 * Plays sound effects through a pool of AudioSource channels that all live on this GameObject.
 * Play takes the first channel whose clip is null and adds a new source when none is free. Update
 * returns a channel to the pool by clearing its clip once it has stopped without being paused.
 * Alongside immediate playback there is a queue in which only the head is active: UpdateQueue
 * counts down its delay, plays it, and removes it when it ends, firing the started and played
 * listeners along the way. Pausing follows the game's pause event, and volumes go through gain
 * parameters and snapshots on the mixer of defaultAudioMixerGroup.
 */
using System;

namespace QuateVia.sound
{
    using UnityEngine;
    using System.Collections.Generic;
    using UnityEngine.Audio;
    using QuateVia.files;
    using System.Collections;

    public class BaseSoundEngine : MonoBehaviour
    {
        public delegate void AudioPlayingHandler(PlayingSound sound);

        /// <summary>
        /// Raised by every successful Play with the new handle, including plays started from the
        /// queue.
        /// </summary>
        public event AudioPlayingHandler OnPlayingStarted;

        public AudioMixerGroup defaultAudioMixerGroup;

        /// <summary>
        /// Index 0 is the "Default" snapshot and index 1 is "Silent" when the mixer has one. It
        /// stays null when no mixer group was assigned at Awake and SetAudioMixerGroup has not run.
        /// </summary>
        public AudioMixerSnapshot[] snapShots { get; protected set; }

        /// <summary>
        /// Only element 0 is ever counted down or played; later entries wait in order and start
        /// their own delay once they reach the head.
        /// </summary>
        List<QueuedSound> queue = new List<QueuedSound>();

        /// <summary>
        /// While true, UpdateQueue returns at once, so queued delays stop counting down as well.
        /// </summary>
        bool paused = false;
        /// <summary>
        /// Consumed by the next unpaused UpdateQueue call, which drops the head entry.
        /// </summary>
        bool skipCurrent = false;

        /// <summary>
        /// Grows through AddChannel and is never shrunk; a channel counts as free exactly when its
        /// source clip is null.
        /// </summary>
        List<AudioChannel> channels = new List<AudioChannel>();

        /// <summary>
        /// The snapshot array gets two entries only if the mixer has a "Silent" snapshot.
        /// TransitionAudioMixerVolume depends on that length.
        /// </summary>
        void Awake()
        {
            if (defaultAudioMixerGroup != null)
            {
                var effectSnapshot = defaultAudioMixerGroup.audioMixer.FindSnapshot("Silent");
                if (effectSnapshot != null)
                {
                    snapShots = new AudioMixerSnapshot[2];
                    snapShots[0] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Default");
                    snapShots[1] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Silent");
                }
                else
                {
                    snapShots = new AudioMixerSnapshot[1];
                    snapShots[0] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Default");
                }
            }
        }

        /// <summary>
        /// Needs defaultAudioMixerGroup to be set; the 0 to 1 setting is converted with
        /// VolumeToGain before it is written to "masterGain".
        /// </summary>
        protected void LoadMasterVolume()
        {
            var settings = LocalSettingsManager.Instance;
            defaultAudioMixerGroup.audioMixer.SetFloat("masterGain", VolumeToGain(settings.MasterVolume));
        }

        /// <summary>
        /// The master gain is applied before the first channel is created, and that channel takes
        /// whatever mixer group is assigned at this moment.
        /// </summary>
        void Start()
        {
            LoadMasterVolume();

            AddChannel();
        }

        void OnEnable()
        {
            // Paired with the removal in OnDisable so that a disabled engine no longer reacts to
            // pauses.
            Game.Instance.PauseEvent += PauseListener;
        }

        void OnDisable()
        {
            // Once Game.Exited is set, the handler is left attached instead of reaching for
            // Game.Instance.
            if (!Game.Exited)
            {
                Game.Instance.PauseEvent -= PauseListener;
            }
        }

        void PauseListener(bool value, PauseCause cause)
        {
            // Every pause cause is treated the same way.
            SetPaused(value);
        }

        void Update()
        {
            // The queue is stepped before recycling, so a queued sound that just ended is removed
            // before its channel is freed.
            UpdateQueue(Time.deltaTime);

            // While AudioListener.pause is set, no channel is freed at all.
            if (!AudioListener.pause)
            {
                for (int i = 0; i < channels.Count; i++)
                {
                    AudioChannel channel = channels[i];

                    // Channels paused through SetPaused also report not playing, so the Paused
                    // flag keeps their clip and stops the channel from being handed out again.
                    if (channel.source.clip != null && !channel.source.isPlaying && !channel.Paused)
                    {
                        channel.source.clip = null;
                    }
                }
            }
        }

        void NotifyPlayingSound(PlayingSound sound)
        {
            if (OnPlayingStarted != null)
            {
                OnPlayingStarted(sound);
            }
        }

        /// <summary>
        /// Listeners of queued entries run first, when callEvents is true. Then every channel
        /// except those played with Independent is stopped and freed, so PlayIndependent sounds
        /// keep going.
        /// </summary>
        public void StopAllSounds(bool callEvents = true)
        {
            ClearQueue(callEvents);

            for (int i = 0; i < channels.Count; i++)
            {
                AudioChannel channel = channels[i];
                if (!channel.parameters.Independent)
                {
                    channel.source.Stop();
                    channel.source.clip = null;
                }
            }
        }

        /// <summary>
        /// A linear scan for the first free channel; the pool grows by one source only when all are
        /// busy.
        /// </summary>
        AudioChannel FindUsableChannel()
        {
            AudioChannel result = null;
            for (int i = 0; i < channels.Count; i++)
            {
                AudioChannel item = channels[i];
                if (item.source.clip == null)
                {
                    result = item;
                    break;
                }
            }

            if (result == null)
            {
                result = AddChannel();
            }

            return result;
        }

        /// <summary>
        /// New sources use the current defaultAudioMixerGroup; SetAudioMixerGroup reroutes the
        /// existing ones.
        /// </summary>
        AudioChannel AddChannel()
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = defaultAudioMixerGroup;
            AudioChannel channel = new AudioChannel(source);
            channels.Add(channel);

            return channel;
        }

        /// <summary>
        /// Picks one name from the RandomSound and plays it at normal pitch. Any exception is
        /// logged and turned into a null result.
        /// </summary>
        public PlayingSound LoadAndPlay(RandomSound clip, float volume = 1f)
        {
            try
            {
                var parameters = new AudioParameters(volume, 1f);
                return LoadAndPlay(clip.GetRandomSound(), parameters);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        public PlayingSound LoadAndPlay(string clipResName, float volume = 1f)
        {
            try
            {
                var parameters = new AudioParameters(volume, 1f);
                return LoadAndPlay(clipResName, parameters);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// A missing resource gives a null clip, which Play rejects with a warning and a null
        /// result.
        /// </summary>
        public PlayingSound LoadAndPlay(string clipResName, AudioParameters parameters)
        {
            try
            {
                var clip = LoadClip(clipResName);
                return Play(clip, parameters);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null set or an empty sounds array; otherwise it plays one clip chosen
        /// uniformly at random.
        /// </summary>
        public PlayingSound Play(SoundSet clip, float volume = 1f, float pitch = 1f)
        {
            if (clip != null)
            {
                if (clip.sounds.Length > 0)
                {
                    return Play(clip.sounds[UnityEngine.Random.Range(0, clip.sounds.Length)], volume, pitch);
                }
            }

            return null;
        }

        public PlayingSound Play(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            AudioParameters parameters = new AudioParameters(volume, pitch);
            return Play(clip, parameters);
        }

        /// <summary>
        /// The returned handle wraps the channel, not the clip, so once the channel is freed and
        /// reused it reflects the newer sound. Priority is applied only after Play succeeds.
        /// </summary>
        public PlayingSound Play(AudioClip clip, AudioParameters parameters)
        {
            if (clip == null)
            {
                Debug.LogWarning("SoundEngine tried to play an empty audio clip.");
                return null;
            }

            // TargetVolume starts equal to the requested volume.
            parameters.TargetVolume = parameters.Volume;

            AudioChannel channel = FindUsableChannel();
            channel.parameters = parameters;

            // volume needs to be set before setting the clip!
            channel.source.volume = channel.parameters.Volume;
            channel.source.loop = parameters.Looping;

            channel.source.clip = clip;
            channel.source.pitch = parameters.FreqFactor;
            try
            {
                channel.source.Play();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Error playing sound: " + clip.name);
                return null;
            }
            // Lower values mean higher priority, as with QueueSound's priority.
            channel.source.priority = parameters.priority;
            PlayingSound result = new PlayingSound(channel);
            NotifyPlayingSound(result);
            return result;
        }

        /// <summary>
        /// Plays a sound on a channel that is not stopped by StopAllSounds.
        /// </summary>
        public PlayingSound PlayIndependent(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            AudioParameters parameters = new AudioParameters(volume, pitch) { Independent = true };
            return Play(clip, parameters);
        }

        /// <summary>
        /// A looping source keeps reporting isPlaying, so Update never frees its channel until it
        /// is stopped.
        /// </summary>
        public PlayingSound PlayLoop(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            AudioParameters parameters = new AudioParameters(volume, pitch) { Looping = true };
            return Play(clip, parameters);
        }

        /// <summary>
        /// Queue sound or sequence of sounds and play them in timeline. If multiple sounds are queued with different names, all are played consecutively.
        /// If sounds with same name is given multiple times they are played only once if played before allowToQueueUpToCount.
        /// </summary>
        /// <param name="allowToQueueUpToCount">How many same sounds can be in queue at maximum.</param>
        public void LoadAndQueueSound(RandomSound sound, SoundListener playedListener = null, SoundListener startedListener = null, float waitSecondsBeforePlaying = 0f, int allowToQueueUpToCount = 2)
        {
            // With nothing to queue, the played listener is still called, with null, so a caller
            // waiting on it is not left hanging.
            if (sound == null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sound to load and queue");
                }

                if (playedListener != null)
                {
                    playedListener(null);
                }
            }
            else
            {
                // One name is chosen at random. If it cannot be loaded, the null clip goes on to
                // QueueSound, which reports it through playedListener.
                var clip = LoadClip(sound);
                QueueSound(clip, playedListener, startedListener, waitSecondsBeforePlaying, allowToQueueUpToCount);
            }
        }

        public void LoadAndQueueSounds(IList<RandomSound> sounds, SoundListener playedListener = null, SoundListener startedListener = null, float waitSecondsBeforePlaying = 0f, float waitBetweenSounds = 0f)
        {
            if (sounds == null || sounds.Count <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sounds to load and queue");
                }

                if (playedListener != null)
                {
                    playedListener(null);
                }
            }
            else
            {
                // LoadClips drops names that fail to load. If none load, the empty list makes
                // QueueSounds call playedListener with null.
                var clips = LoadClips(sounds);
                QueueSounds(clips, playedListener, startedListener, waitSecondsBeforePlaying, waitBetweenSounds);
            }
        }

        /// <summary>
        /// Queue sound or sequence of sounds and play them in timeline. If multiple sounds are queued with different names, all are played consecutively.
        /// If sounds with same name is given multiple times they are played only once if played before maxSameCount.
        /// </summary>
        /// <param name="allowToQueueUpToCount">How many same sounds can be in queue at maximum.</param>
        /// <param name="priority">The lower value, the higher the priority. 0-128 is highest, 256 is lowest.</param>
        public void QueueSound(AudioClip clip, SoundListener playedListener = null, SoundListener startedListener = null, float waitSecondsBeforePlaying = 0f, int allowToQueueUpToCount = 2, int priority = 128)
        {
            // With a null clip the played listener is called at once, and it gets a QueuedSound
            // whose clip is null, not a null argument.
            if (clip == null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No clip to queue");
                }

                if (playedListener != null)
                {
                    QueuedSound queuedSound1 = new QueuedSound();
                    queuedSound1.clip = clip;
                    playedListener(queuedSound1);
                }

                return;
            }

            // if there is callback it means that this sound is needed for something (no way to concellate them out)
            if (playedListener == null)
            {
                // find how many same sounds are already playing
                int sameCount = 0;
                foreach (var item in queue)
                {
                    if (item.clip != null && item.clip.name == clip.name)
                    {
                        sameCount++;
                    }
                }
                // Entries with a played listener skip this limit. For example, with the default of
                // 2 and two queued entries whose clip name matches, counting a head that is
                // already playing, a third one without a listener is dropped silently.
                if (sameCount >= allowToQueueUpToCount)
                {
                    return;
                }
            }

            QueuedSound queuedSound = new QueuedSound();
            queuedSound.clip = clip;
            // timeBeforePlay starts at 0, so this sets the delay; it counts down only while the
            // entry is at the head.
            queuedSound.timeBeforePlay += waitSecondsBeforePlaying;
            queuedSound.startedListener = startedListener;
            queuedSound.playedListener = playedListener;
            queuedSound.priority = priority;
            queue.Add(queuedSound);
        }

        /// <summary>
        /// The played listener is attached only to the last clip, while the started listener fires
        /// for every clip. Entries without a listener are still subject to the duplicate limit of
        /// 2. For example, three copies of one clip with a listener all get queued: the first two
        /// are under the limit and the third carries the listener.
        /// </summary>
        public void QueueSounds(IList<AudioClip> sounds, SoundListener playedListener = null, SoundListener startedListener = null, float waitSecondsBeforePlaying = 0f, float waitBetweenSounds = 0f, int priority = 128)
        {
            if (sounds == null || sounds.Count <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sound to queue");
                }

                if (playedListener != null)
                {
                    playedListener(null);
                }
                return;
            }

            for (int i = 0; i < sounds.Count; i++)
            {
                SoundListener localPlacedListener = null;
                AudioClip clip = sounds[i];
                if (i == sounds.Count - 1) // if last add callback to it
                {
                    localPlacedListener = playedListener;
                }

                if (i == 0)
                {
                    QueueSound(clip, localPlacedListener, startedListener, waitSecondsBeforePlaying, priority: priority);
                }
                else
                {
                    // Later clips wait waitBetweenSounds measured from when the previous entry
                    // leaves the head, not from when the call is made.
                    QueueSound(clip, localPlacedListener, startedListener, waitBetweenSounds, priority: priority);
                }
            }
        }

        public void SkipCurrent()
        {
            // The flag is set only when there is something to skip; it takes effect on the next
            // unpaused frame.
            if (queue.Count > 0)
            {
                skipCurrent = true;
            }
        }

        /// <summary>
        /// Advances at most the head entry each frame. The time value is Time.deltaTime, so delays
        /// follow the game's time scale. For example, a 0.5 second delay at 60 frames per second
        /// starts after about 30 frames.
        /// </summary>
        void UpdateQueue(float time)
        {
            if (paused)
            {
                return;
            }

            if (queue.Count > 0)
            {
                QueuedSound queuedSound = queue[0];

                if (skipCurrent)
                {
                    if (queuedSound.started)
                    {
                        if (queuedSound.playingSound != null)
                        {
                            queuedSound.playingSound.Stop();
                        }
                    }
                    // Removal happens before the listener runs, and the listener is cleared first.
                    // A listener can therefore queue new sounds, and it can never fire twice for
                    // one entry.
                    queue.RemoveAt(0);
                    skipCurrent = false;

                    if (queuedSound.playedListener != null)
                    {
                        SoundListener listener = queuedSound.playedListener;
                        queuedSound.playedListener = null;
                        listener(queuedSound);
                    }

                    return;
                }

                if (queuedSound.started)
                {
                    // A null playingSound means Play failed, and that also counts as finished. A
                    // sound that stops only because AudioListener.pause is set is not treated as
                    // ended.
                    if (queuedSound.playingSound == null || (!queuedSound.playingSound.isPlaying && !AudioListener.pause))
                    {
                        queue.RemoveAt(0);
                        if (queuedSound.playedListener != null)
                        {
                            SoundListener listener = queuedSound.playedListener;
                            queuedSound.playedListener = null;
                            listener(queuedSound);
                        }
                    }
                }
                else
                {
                    queuedSound.timeBeforePlay -= time;

                    if (queuedSound.timeBeforePlay <= 0)
                    {
                        // started is set even if Play then fails; the null playingSound then
                        // removes the entry on the next frame.
                        queuedSound.started = true;
                        if (queuedSound.startedListener != null)
                        {
                            SoundListener listener = queuedSound.startedListener;
                            queuedSound.startedListener = null;
                            listener(queuedSound);
                        }

                        // Queued sounds always play at full volume and normal pitch; only the
                        // priority comes from the entry.
                        AudioParameters parameters = new AudioParameters(1f, 1f);
                        parameters.priority = queuedSound.priority;
                        queuedSound.playingSound = Play(queuedSound.clip, parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the state actually changes. Only channels that were playing at pause
        /// time are flagged Paused, independent ones included. Resuming restarts just those flagged
        /// channels, so sounds that had already ended stay free.
        /// </summary>
        public void SetPaused(bool paused)
        {
            if (this.paused != paused)
            {
                this.paused = paused;
                if (paused)
                {
                    for (int i = 0; i < channels.Count; i++)
                    {
                        AudioChannel channel = channels[i];
                        if (channel.source.clip != null && channel.source.isPlaying)
                        {
                            channel.Paused = paused;
                            channel.source.Pause();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < channels.Count; i++)
                    {
                        AudioChannel channel = channels[i];
                        if (channel.source.clip != null && channel.Paused)
                        {
                            channel.Paused = paused;
                            channel.source.Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A queue entry still waiting out its delay counts as playing. Independent and looping
        /// channels count too.
        /// </summary>
        public bool IsPlaying()
        {
            if (queue.Count > 0)
            {
                return true;
            }

            for (int i = 0; i < channels.Count; i++)
            {
                var channel = channels[i];
                if (channel.source.isPlaying)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only if the sound queue is empty. Does not consider if actual sounds are playing.
        /// </summary>
        public bool IsQueueEmpty()
        {
            // Calls no methods on the entries and ignores channels.
            return queue.Count == 0;
        }

        /// <summary>
        /// The queue is emptied before any listener runs, so sounds that listeners queue during the
        /// callback are kept. A head sound that is already playing keeps playing on its channel;
        /// StopAllSounds stops that separately.
        /// </summary>
        public void ClearQueue(bool callEvents = true)
        {
            if (callEvents)
            {
                List<QueuedSound> tempList = new List<QueuedSound>();
                foreach (QueuedSound item in queue)
                {
                    if (item.playedListener != null)
                    {
                        tempList.Add(item);
                    }
                }
                queue.Clear();
                foreach (QueuedSound item in tempList)
                {
                    item.playedListener(item);
                }
            }
            else
            {
                queue.Clear();
            }
        }

        public int GetQueueLength()
        {
            return queue.Count;
        }

        public bool HasQueuedSounds()
        {
            return queue.Count > 0;
        }
        /// <summary>
        /// One name is drawn per RandomSound. Names that fail to load are dropped, so the list can
        /// be shorter than the input, and null is returned for empty input.
        /// </summary>
        public static List<AudioClip> LoadClips(IList<RandomSound> sounds)
        {
            if (sounds == null || sounds.Count <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sounds");
                }

                return null;
            }

            var tempList = new List<string>();
            for (var i = 0; i < sounds.Count; i++)
            {
                tempList.Add(sounds[i].GetRandomSound());
            }

            return LoadClips(tempList);
        }

        public static List<AudioClip> LoadClips(IList<string> resourceNames)
        {
            if (resourceNames == null || resourceNames.Count <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No resource names");
                }

                return null;
            }

            List<AudioClip> tempQueue = new List<AudioClip>();

            for (int i = 0; i < resourceNames.Count; i++)
            {
                var resourceName = resourceNames[i];
                var clip = LoadClip(resourceName);
                if (clip != null)
                {
                    tempQueue.Add(clip);
                }
            }

            return tempQueue;
        }

        /// <summary>
        /// Like LoadClips, but each entry is a path resolved through LoadRandomClip rather than a
        /// direct resource name.
        /// </summary>
        public static List<AudioClip> LoadRandomClips(IList<string> resourceNames)
        {
            if (resourceNames == null || resourceNames.Count <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No resource names");
                }

                return null;
            }

            List<AudioClip> tempQueue = new List<AudioClip>();

            for (int i = 0; i < resourceNames.Count; i++)
            {
                var resourceName = resourceNames[i];
                var clip = LoadRandomClip(resourceName);
                if (clip != null)
                {
                    tempQueue.Add(clip);
                }
            }

            return tempQueue;
        }

        /// <summary>
        /// Loads randomly a clip from the resource names of the given random sound.
        /// </summary>
        /// <returns>The clip.</returns>
        /// <param name="randomSound">Random sound.</param>
        public static AudioClip LoadClip(RandomSound randomSound)
        {
            if (randomSound == null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sound resource");
                }

                return null;
            }

            if (randomSound.sounds == null || randomSound.sounds.Length <= 0)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No sounds");
                }

                return null;
            }

            return LoadClip(randomSound.GetRandomSound());
        }

        /// <summary>
        /// Loads randomly a clip from given path, separated by slash or backslash.
        /// </summary>
        public static AudioClip LoadRandomClip(string resourceName)
        {
            // Null and empty paths are rejected before any splitting.
            if (string.IsNullOrEmpty(resourceName))
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No resource names");
                }

                return null;
            }

            char[] charArray = { '/', '\\' };

            // Splits at the last slash or backslash: "a/b/c" gives base path "a/b" and name "c",
            // while a path with no separator keeps an empty base path and the whole string as the
            // name.
            int index = resourceName.LastIndexOfAny(charArray, resourceName.Length - 1);
            string basePath = string.Empty;
            string name = resourceName;
            if (index >= 0)
            {
                basePath = resourceName.Substring(0, index);
                name = resourceName.Substring(index + 1, resourceName.Length - index - 1);
            }

            var randomSound = ResourceList.Instance.GetRandomSound(basePath, name);
            if (randomSound != null)
            {
                var clip = LoadClip(randomSound);
                if (clip != null)
                {
                    // Renaming the clip to the full path makes QueueSound's duplicate check and
                    // the music progress keys use that path.
                    clip.name = resourceName;
                }
                return clip;
            }
            else
            {
                Debug.LogWarning("Could not find sound " + resourceName);
            }

            return null;
        }

        public static AudioClip LoadClip(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No resource names");
                }

                return null;
            }

            // The loaded object is renamed to the exact resource name requested, which later name
            // comparisons rely on.
            var obj = ResourceList.Instance.GetResource(resourceName, true);
            if (obj != null)
            {
                AudioClip clip = obj as AudioClip;
                clip.name = resourceName;
                return clip;
            }
            else
            {
                Debug.LogWarning("Could not find sound " + resourceName);
            }

            return null;
        }

        /// <summary>
        /// Transitions the audio mixer volume between the default and silent snapshots. Good for making sound effects less distrubing if music is played over them.
        /// </summary>
        /// <param name="value">Weight of the default snapshot; the silent snapshot gets 1 - value.</param>
        /// <param name="time">Time to transition</param>
        public void TransitionAudioMixerVolume(float value, float time)
        {
            // Only acts when both snapshots exist. For example, value 0.25 weights Default at 0.25
            // and Silent at 0.75 over the given time.
            if (defaultAudioMixerGroup != null && snapShots.Length == 2)
            {
                defaultAudioMixerGroup.audioMixer.TransitionToSnapshots(snapShots, new float[] { value, 1f - value }, time);
            }
        }

        /// <summary>
        /// Set the volume (0-1)
        /// </summary>
        public void SetEffectsVolume(float volume)
        {
            var gain = VolumeToGain(volume);
            // Reaches the mixer through the first snapshot, so snapShots must already be built.
            snapShots[0].audioMixer.SetFloat("effectsGain", gain);
        }

        /// <summary>
        /// Converts a volume value (0-1) to a logaritmic gain value (for the audio mixer).
        /// </summary>
        public static float VolumeToGain(float value)
        {
            if (value <= 0)
            {
                return -80;
            }
            else if (value >= 1)
            {
                return 0;
            }

            return 10 * Mathf.Log(value);
        }

        public void SetAudioMixerGroup(string mixerName, string groupName)
        {
            var mixer = Resources.Load(mixerName) as AudioMixer;
            // The first group whose path matches groupName becomes the output.
            defaultAudioMixerGroup = mixer.FindMatchingGroups(groupName)[0];

            var effectSnapshot = defaultAudioMixerGroup.audioMixer.FindSnapshot("Silent");
            // Rebuilt the same way as in Awake, so TransitionAudioMixerVolume and SetEffectsVolume
            // act on the new mixer.
            snapShots = effectSnapshot != null
                ? new AudioMixerSnapshot[] { defaultAudioMixerGroup.audioMixer.FindSnapshot("Default"), effectSnapshot }
                : new AudioMixerSnapshot[] { defaultAudioMixerGroup.audioMixer.FindSnapshot("Default") };

            var settings = LocalSettingsManager.Instance;
            defaultAudioMixerGroup.audioMixer.SetFloat("masterGain", VolumeToGain(settings.MasterVolume));

            // Existing channels are rerouted here; channels added later pick up the new group in
            // AddChannel.
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].source.outputAudioMixerGroup = defaultAudioMixerGroup;
            }
        }
    }
}
