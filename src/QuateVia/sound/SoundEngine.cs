/*
 * Sound-effect singleton created on demand under Game.PersistentObject unless the game has exited.
 * It routes output to the "Effects" group of the DefaultAudioMixer resource and adds positional
 * one-shot sources and a click sound limited to once per frame.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace QuateVia.sound
{
    public class SoundEngine : BaseSoundEngine
    {
        static SoundEngine _instance;

        public static SoundEngine Instance
        {
            get
            {
                // After Game.Exited nothing is created, so callers can receive null.
                if (_instance == null && !Game.Exited)
                {
                    CreateInstance();
                }

                return _instance;
            }
        }

        public static bool HasInstance
        {
            // Does not create an instance, unlike Instance.
            get { return _instance != null && !Game.Exited; }
        }

        public static void CreateInstance()
        {
            if (_instance == null && !Game.Exited)
            {
                GameObject go = new GameObject("SoundEngine");
                go.transform.SetParent(Game.PersistentObject.transform);
                _instance = go.AddComponent<SoundEngine>();
            }
        }

        GameObject persistentEffectObject;
        AudioSource persistentAudio;

        AudioClip clickSound;

        int clickSoundPlayedOnFrame;

        /// <summary>
        /// The effects gain is applied only after the mixer group is assigned. The click source
        /// sits on a child object and has playOnAwake off, so it makes no sound until
        /// PlayClickEffect.
        /// </summary>
        void Start()
        {
            var mixer = Resources.Load("DefaultAudioMixer") as AudioMixer;
            defaultAudioMixerGroup = mixer.FindMatchingGroups("Effects")[0];

            LoadEffectsVolume();


            persistentEffectObject = new GameObject("PersistentEffects");
            persistentEffectObject.transform.SetParent(transform);

            clickSound = Resources.Load("sound/effects/naks") as AudioClip;

            persistentAudio = persistentEffectObject.AddComponent<AudioSource>();
            persistentAudio.outputAudioMixerGroup = defaultAudioMixerGroup;
            persistentAudio.playOnAwake = false;
        }

        public void LoadEffectsVolume()
        {
            var settings = files.LocalSettingsManager.Instance;
            defaultAudioMixerGroup.audioMixer.SetFloat("effectsGain", VolumeToGain(settings.EffectsVolume));
        }

        /// <summary>
        /// Plays sound on sources position in 3d space (need to have a spatial source)
        /// </summary>
        /// <param name="sound">Sound.</param>
        public void Play3D(AudioClip sound, GameObject gameObject)
        {
            // Each call adds a new source to the target object, and it is removed once the clip
            // has had time to finish.
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = defaultAudioMixerGroup;
            source.clip = sound;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 0;
            source.maxDistance = 30;
            source.spread = 160;
            source.Play();
            // A null clip makes the source be destroyed right away instead of after the clip's
            // length.
            Destroy(source, sound != null ? sound.length : 0f);
        }

        public void PlayClickEffect()
        {
            // A second call in the same frame is ignored, so two clicks in one frame sound once.
            if (clickSoundPlayedOnFrame == Time.frameCount)
            {
                return;
            }

            if (persistentEffectObject != null &&
                persistentEffectObject.GetComponent<AudioSource>() != null &&
                clickSound != null)
            {
                // PlayOneShot lets clicks from different frames overlap on the single source.
                persistentAudio.PlayOneShot(clickSound, 0.8f);
                clickSoundPlayedOnFrame = Time.frameCount;
            }
            else
            {
                Debug.LogWarning("Click sound not loaded!");
            }
        }

        public void OnApplicationQuit()
        {
            // Clears the static reference when the application quits.
            _instance = null;
        }
    }
}
