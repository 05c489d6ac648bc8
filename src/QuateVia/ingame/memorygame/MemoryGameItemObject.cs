/*
 * Animates one memory card. UpdateCard, called each frame by MemoryGame, eases the visuals toward
 * a target offset and plays a horizontal flip whose midpoint swaps between face and back. Exposed
 * changes at once, while the visible content follows at the flip midpoint. Hovering lifts a
 * face-down interactable card by 15 units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.memorygame
{
    public class MemoryGameItemObject : UITrialObject, IPointerEnterHandler, IPointerExitHandler {
        [Header("Memory Game Item")]
        [SerializeField] private AnimationCurve flipAnimCurve;

        public MemoryGame Game { get; set; }
        public Vector2 Offset { get; set; }
        public RectTransform VisualsTransform { get; set; }
        public bool Exposed { get; private set; }

        private Vector2 targetOffset, vel;
        private bool flipping, flipped;
        private float flipTimer;

        void Start()
        {
            targetOffset = Offset;
        }

        public void SetExposed(bool exposed, bool animate = true)
        {
            Exposed = exposed;

            // Turning a card down also drops any hover lift.
            if (!exposed) { ResetOffset(); }

            if (animate)
            {
                flipping = true;
                flipped = false;
                flipTimer = 0;
            }
            else
            {
                SetContentExposed(exposed);
            }

        }

        internal void UpdateCard()
        {
            VisualsTransform.anchoredPosition = Vector2.SmoothDamp(VisualsTransform.anchoredPosition, targetOffset, ref vel, 0.1f);

            if (flipping)
            {
                // The timer runs at six units per second, so a flip lasts about 1/6 second and the
                // content swaps once the timer passes 0.5.
                if (!flipped && flipTimer >= 0.5f)
                {
                    SetContentExposed(Exposed);
                    flipped = true;
                }

                flipTimer += Time.deltaTime * 6;
                if (flipTimer >= 1)
                {
                    flipping = false;
                    VisualsTransform.localScale = Vector3.one;
                    // If one frame carried the timer from below 0.5 past 1, the midpoint swap was
                    // skipped, so it happens here.
                    if (!flipped)
                    {
                        SetContentExposed(Exposed);
                    }
                }
                else
                {
                    VisualsTransform.localScale = new Vector3(flipAnimCurve.Evaluate(flipTimer), 1, 1);
                }
            }
        }

        private void SetContentExposed(bool val)
        {
            if (text != null) text.enabled = val;
            if (itemImage != null) itemImage.enabled = val;
            // Sprites come from Game, so Game must be set before the first call.
            itemBackground.sprite = val ? Game.cardExposed : Game.cardBackground;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (!Exposed && selectable.IsInteractable()) {
                targetOffset = new Vector2(Offset.x, Offset.y + 15);
                vel = Vector2.zero;
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (!Exposed && selectable.IsInteractable()) {
                ResetOffset();
            }
        }

        /// <summary>
        /// Zeroing the velocity makes the smoothing start fresh toward the rest offset.
        /// </summary>
        internal void ResetOffset()
        {
            targetOffset = Offset;
            vel = Vector2.zero;
        }
    }
}
