/*
 * A lazily created singleton that plays scene music. On each scene start it looks for a MusicSet.
 * If that set differs from the current one, it fades out the previous AudioSource, saving its
 * sample position, and hands a new AudioSource on its own GameObject to the MusicSet to play.
 * Volume goes through the "musicGain" mixer parameter, and the source that is playing is tracked
 * in activeMusic.
 */
using System.Collections;
using QuateVia.files;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace QuateVia.sound
{
    public class MusicEngine : MonoBehaviour
    {
        private static MusicEngine instance;

        public static MusicEngine Instance
        {
            get
            {
                CreateInstance();
                return instance;
            }
        }

        public AudioMixerGroup audioMixer;
        private MusicSet currentMusic;

        private LocalSettingsManager settings;

        /// <summary>
        /// settings is assigned before LoadMusicVolume and SceneChanged because both read it.
        /// Calling SceneChanged right away covers an engine created partway through a scene.
        /// </summary>
        public static void CreateInstance()
        {
            if (instance == null)
            {
                var prefab = Instantiate(Resources.Load("music/MusicEngine")) as GameObject;
                prefab.name = "MusicEngine";
                instance = prefab.GetComponent<MusicEngine>();
                instance.settings = LocalSettingsManager.Instance;
                instance.LoadMusicVolume();
                prefab.transform.SetParent(Game.PersistentObject.transform);

                // Maybe we are in the middle of a scene, load the current music
                instance.SceneChanged(SceneManager.GetActiveScene().name);
            }
        }

        public void LoadMusicVolume()
        {
            // Uses the static instance's mixer group, so it depends on CreateInstance having run.
            instance.audioMixer.audioMixer.SetFloat("musicGain", BaseSoundEngine.VolumeToGain(settings.MusicVolume));
        }

        private void Start()
        {
            Game.Instance.SceneStartedEvent += SceneChanged;
        }

        private void OnDestroy()
        {
            instance = null;
            if (!Game.Exited)
            {
                Game.Instance.SceneStartedEvent -= SceneChanged;
            }
        }

        public MusicSet FindMusic(string sceneName)
        {
            // Returns whatever MusicSet FindObjectOfType finds; sceneName plays no part in the
            // lookup.
            var music = FindObjectOfType<MusicSet>();
            return music;
        }

        /// <summary>
        /// Stops the music when it is disabled or the scene has no MusicSet. It keeps playing when
        /// the same set is found again. Otherwise it swaps in a new source.
        /// </summary>
        public void SceneChanged(string scene)
        {
            MusicSet music = FindMusic(scene);

            // stop music if music was found is null or music is turned off
            if (!settings.MusicEnabled || music == null)
            {
                StopCurrentMusic();
                return;
            }

            // it is already playing, no need to do anything
            if (music == currentMusic)
            {
                return;
            }

            StopCurrentMusic();

            // The source lives on the engine's persistent object, so activeMusic can still be
            // faded after the MusicSet's scene is gone.
            activeMusic = music.channel = gameObject.AddComponent<AudioSource>();
            music.channel.outputAudioMixerGroup = instance.audioMixer;
            music.channel.loop = true;
            music.channel.volume = 0;
            music.StartPlaying(this);

            currentMusic = music;
        }

        AudioSource activeMusic = null;

        /// <summary>
        /// Saving timeSamples under the clip name lets a later StartPlaying of that clip resume
        /// from the point where the fade began. The fade then destroys the source after 0.5
        /// seconds.
        /// </summary>
        void StopCurrentMusic()
        {
            if (activeMusic != null)
            {
                StartCoroutine(FadeRoutine(activeMusic, 0.5f, 0, true));
                MusicSet.SetMusicProgress(activeMusic.clip.name, activeMusic.timeSamples);
                activeMusic = null;
            }

            currentMusic = null;
        }

        /// <summary>
        /// Re-enabling restarts music only when nothing is audibly playing. Disabling stops every
        /// MusicSet channel at once, with no fade and no saved position.
        /// </summary>
        public void MusicToggled()
        {
            if (settings.MusicEnabled)
            {
                // reset music
                if (currentMusic == null || currentMusic.channel == null || !currentMusic.channel.isPlaying)
                {
                    SceneChanged(SceneManager.GetActiveScene().name);
                }
            }
            else
            {
                var musicSets = FindObjectsOfType<MusicSet>();
                foreach (var music in musicSets)
                {
                    music.StopPlaying();
                }
                currentMusic = null;
            }
        }

        public void PauseMusic(bool value)
        {
            // The component is disabled while paused and enabled again on resume.
            enabled = !value;

            MusicSet[] musicSets = FindObjectsOfType<MusicSet>();
            foreach (var music in musicSets)
            {
                if (music.channel != null)
                {
                    if (value)
                        music.channel.Pause();
                    else
                        music.channel.UnPause();
                }
            }
        }

        /// <summary>
        /// Measures elapsed time with realtimeSinceStartup, so the fade is unaffected by
        /// Time.timeScale. For example, fading from 0 to 0.8 over 1 second gives 0.4 after half a
        /// second. A time of 0 skips the loop and sets the target at once.
        /// </summary>
        internal static IEnumerator FadeRoutine(AudioSource channel, float time, float targetVolume, bool stopWhenComplete)
        {
            float timePassed = 0f;
            var startVolume = channel.volume;
            var realTime = Time.realtimeSinceStartup;
            while (timePassed < time)
            {
                channel.volume = Mathf.Lerp(startVolume, targetVolume, timePassed / time);
                yield return null;
                var realNow = Time.realtimeSinceStartup;
                timePassed += realNow - realTime;
                realTime = realNow;

            }
            channel.volume = targetVolume;
            if (stopWhenComplete)
            {
                // Removes only the AudioSource component, not its GameObject.
                Destroy(channel);
            }
        }

    }
}
