/*
 * A single slot in the sentence layout that holds at most one word tile. Assigning CurrentText
 * first releases any previous tile back to its starting position. It then either takes the new
 * tile, marking the slot Used and hiding the placeholder image, or marks the slot Free and shows
 * the image again if it was enabled at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class WordPosition : MonoBehaviour
    {
        public enum WordPositionStatus
        {
            Free, Used, Predetermined
        }

        public WordPositionStatus status = WordPositionStatus.Free;
        [SerializeField]
        private Image tempHolderImage;
        private SentenceTrialObject _currentText = null;
        /// <summary>
        /// Taken from the image's enabled state in Awake, and decides whether the placeholder is
        /// shown while the slot is empty.
        /// </summary>
        private bool showImage;

        public SentenceTrialObject CurrentText
        {
            get
            {
                return _currentText;
            }
            set
            {
                if (_currentText != null)
                {
                    _currentText.draggableText.Holder = null;
                    _currentText.draggableText.ResetPos();
                    _currentText = null;
                }
                if (value != null)
                {
                    // SetParent without a second argument keeps the tile's world position when it
                    // moves under this slot.
                    value.transform.SetParent(this.transform);
                    status = WordPositionStatus.Used;
                    tempHolderImage.gameObject.SetActive(false);
                    value.draggableText.Holder = this;
                    value.draggableText.InPlace = true;
                    _currentText = value;
                }
                else
                {
                    // Clearing the slot sets it to Free even if it was Predetermined.
                    status = WordPositionStatus.Free;
                    tempHolderImage.gameObject.SetActive(showImage);
                }
            }
        }

        private void Awake()
        {
            showImage = tempHolderImage.enabled;
        }
    }
}
