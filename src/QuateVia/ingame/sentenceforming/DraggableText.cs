/*
 * A clickable word chip in the sentence-forming UI. Init gives it its panel, the holder it returns
 * to and a camera. A click that does not end a drag plays a sound and asks the panel to toggle the
 * chip's trial object. InPlace swaps the sprite and fades the colour, and clearing Holder sends
 * the chip back to the items holder.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableText : Selectable, IPointerClickHandler
    {
        private RectTransform rectTrans;
        private bool _inPlace;
        private WordPosition _holder;
        RectTransform itemsHolder { get; set; }
        Camera itemsCam { get; set; }
        public SentencePanel sentencePanelScript { get; set; }

        [SerializeField] private SentenceTrialObject trialObject;

        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite placedSprite;

        /// <summary>
        /// When placed, the normal colour becomes fully transparent and the disabled colour follows
        /// at half that alpha. The sprite changes only when the two sprites differ.
        /// </summary>
        public bool InPlace
        {
            get { return _inPlace; }
            set
            {
                _inPlace = value;

                if (normalSprite != placedSprite)
                {
                    image.sprite = value ? placedSprite : normalSprite;
                }
               
                SwitchColorAlpha(value ? 0 : 1);
            }
        }

        public WordPosition Holder
        {
            get { return _holder; }
            set
            {
                _holder = value;
                // A null holder reparents to the items holder without keeping the world position,
                // so the chip takes its local layout there.
                if (_holder == null)
                {
                    rectTrans.SetParent(itemsHolder, false);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Cached here; Holder and ResetPos rely on it, so they need Awake to have run.
            rectTrans = (RectTransform)transform;
        }

        public void Init(SentencePanel sentencePanel, RectTransform itemsHolder, Camera cam)
        {
            this.sentencePanelScript = sentencePanel;
            this.itemsHolder = itemsHolder;
            this.itemsCam = cam;
        }

        public void SwitchColorAlpha(float alpha)
        {
            // ColorBlock is a struct, so it is copied, edited and assigned back for the change to
            // take effect.
            ColorBlock colBlock = colors;
            Color tmpCol = colBlock.normalColor;
            tmpCol.a = alpha;
            colBlock.normalColor = tmpCol;

            tmpCol = colBlock.disabledColor;
            // Disabled alpha is half the normal alpha: 1 gives 0.5, and 0 stays 0.
            tmpCol.a = alpha * 0.5f;
            colBlock.disabledColor = tmpCol;

            colors = colBlock;
        }

        public void SetNormalColor(Color color)
        {
            ColorBlock colorBlock = colors;
            colorBlock.normalColor = color;
            colors = colorBlock;
        }

        internal void ResetPos()
        {
            // Unlike the Holder setter, this keeps the world position while reparenting.
            rectTrans.SetParent(itemsHolder);
            InPlace = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Pointer releases that end a drag are ignored, so only plain clicks toggle the word.
            if (!eventData.dragging && IsInteractable())
            {
                QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
                sentencePanelScript.ToggleObject(trialObject);
            }
        }
    }
}
