/*
 * Moves an instructor head's jaw to the amplitude reported by a sibling monitor. The player can
 * skip the current sound by clicking the head, or by pressing Space while its button is
 * interactable. In Start the object deactivates itself unless the pelican instructor is selected.
 * Skips go to the trial game's sound engine when that module is found, otherwise to the global
 * SoundEngine.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.game;
using QuateVia.ingame;

namespace QuateVia.sound
{
    [RequireComponent(typeof(AmplitudeMonitor))]
    [RequireComponent(typeof(Button), typeof(Collider2D))]
    public class PelicanHead : MonoBehaviour
    {
        private Quaternion initialRotation;

        private AmplitudeMonitor monitor;
        private Button button;
        public RectTransform jaw;
        public float amplitudePeakClamp = 100;
        public float peakScale = 2;
        public float maxJawRotation = 15;

        private BaseTrialGame baseTrialGame;

        private void Start()
        {
            if (GameSettings.uiSettings.instructorType != InstructorType.Pelican)
                gameObject.SetActive(false);

            baseTrialGame = GameModule.FindModule<BaseTrialGame>();
        }

        private void Awake()
        {
            button = GetComponent<Button>();
            monitor = GetComponent<AmplitudeMonitor>();
            monitor.AmplitudeChangedListener += HandleAmplitudeChanged;
            // The jaw's starting rotation is the closed position that amplitude offsets are added
            // to.
            initialRotation = jaw.localRotation;
            gameObject.AddEventListener<UGUIButtonPressedEvent>(HandleButtonClicked);
        }

        private void HandleAmplitudeChanged(float previous, float current)
        {
            if (enabled)
            {
                // Amplitude is divided by the clamp and limited to 0..1. With the defaults, an
                // amplitude of 50 opens the jaw 7.5 degrees, and 100 or more opens it the full 15.
                var amplitudePeak = current / amplitudePeakClamp;
                var peakScaled = Mathf.Clamp(amplitudePeak, 0, 1);
                var euler = initialRotation.eulerAngles;
                jaw.localRotation = Quaternion.Euler(euler.x, euler.y,
                    euler.z + maxJawRotation*peakScaled);
            }
        }

        void HandleButtonClicked(UGUIButtonPressedEvent e)
        {
            SkipCurrentSound();
        }

        public void SkipCurrentSound()
        {
            if (baseTrialGame != null)
            {
                baseTrialGame.trialSoundEngine.SkipCurrent();
            }
            else
            {
                SoundEngine.Instance.SkipCurrent();
            }
        }

        void Update()
        {
            if (button != null && button.IsInteractable())
            {
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    SkipCurrentSound();
                }
            }
        }
    }
}
