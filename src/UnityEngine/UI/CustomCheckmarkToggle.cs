/*
 * Toggle that swaps its checkmark Image's sprite and colour by state: one pair for on, one for
 * off, and a third when ShowMixedValue is set, which takes precedence over isOn. The checkmark is
 * refreshed at Start, on each value change in play mode, and whenever ShowMixedValue is assigned.
 * Its GameObject is hidden when the chosen sprite is null.
 */
namespace UnityEngine.UI {
    public class CustomCheckmarkToggle : Toggle {

        [SerializeField] private Sprite selectedCheckmark;
        [SerializeField] private Sprite deselectedCheckmark;
        [SerializeField] private Sprite mixedCheckmark;
        
        [SerializeField] private Color selectedCheckmarkColor = Color.white;
        [SerializeField] private Color deselectedCheckmarkColor = Color.white;
        [SerializeField] private Color mixedCheckmarkColor = Color.white;

        private Image checkmark;

        private bool showMixedValue;
        public bool ShowMixedValue {
            get { return showMixedValue; }
            set {
                showMixedValue = value;
                ChooseCheckmark(isOn);
            }
        }

        protected override void Awake() {
            base.Awake();
            // If the graphic is not an Image, checkmark stays null and ChooseCheckmark does
            // nothing.
            checkmark = graphic as Image;
            // The look comes from the sprite and colour swap in ChooseCheckmark.
            toggleTransition = ToggleTransition.None;

            // The Application.isPlaying check keeps an edit-mode Awake from registering the
            // listener.
            if (Application.isPlaying) {
                onValueChanged.AddListener(ChooseCheckmark);
            }
        }

        protected override void Start() {
            base.Start();
            ChooseCheckmark(isOn);
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (Application.isPlaying) {
                onValueChanged.RemoveListener(ChooseCheckmark);
            }
        }

        private void ChooseCheckmark(bool selected) {
            if (checkmark != null) {
                if (!ShowMixedValue) {
                    checkmark.sprite = selected ? selectedCheckmark : deselectedCheckmark;
                    checkmark.color = selected ? selectedCheckmarkColor : deselectedCheckmarkColor;
                } else {
                    checkmark.sprite = mixedCheckmark;
                    checkmark.color = mixedCheckmarkColor;
                }
                // Forces full alpha so the off sprite is visible; showing or hiding is left to the
                // sprite check below.
                checkmark.canvasRenderer.SetAlpha(1);
                checkmark.gameObject.SetActive(checkmark.sprite != null);
            }
        }
    }
}
