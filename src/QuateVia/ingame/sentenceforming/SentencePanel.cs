/*
 * Manages the sentence area: its word slots, the text built from them, and the animations around
 * them. SetupWordHolders gathers the slots under the layout, and the lookup methods, ToggleObject
 * and SentenceReady all read that list, so it must run first. Two methods read the layout's direct
 * children in order to build a '|'-joined sentence, one from plain text and one from logging
 * names. The RemoveAll and RemoveIncorrect coroutines tint the layout or the words, wait, then
 * empty slots and call a completion delegate. ShowThoughtBubbles and HideSpeechBubbles show and
 * hide the bubbles and the layout.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

using Prime31.GoKitLite;
using System.Linq;

namespace QuateVia.ingame.sentenceforming
{
    public class SentencePanel : MonoBehaviour
    {
        [SerializeField]
		private Camera guiCam;
        
		[SerializeField]
		private Color wrongColor = Color.red;
		
        [SerializeField]
		private GameObject[] thoughtBubbles;
		
        public FlowLayoutGroup sentenceLayout;
		public RectTransform itemsHolder;
		
        internal bool rightToLeft;
        internal bool freestyle;

        public List<WordPosition> wordHolders { get; private set; }
        
        public UnityEvent sentenceUpdatedEvent;
        
        /// <summary>
        /// Image on the sentence layout, tinted by RemoveAll.
        /// </summary>
        private Image layoutImage;

        private void Awake()
        {
            this.layoutImage = this.sentenceLayout.GetComponent<Image>();
        }

        // Use this for initialization
        private void Start ()
        {
            // rightToLeft is set by SentenceForming.Awake before this runs; when it is set, the
            // layout fills from the right.
            if (this.rightToLeft)
            {
                this.sentenceLayout.childAlignment = TextAnchor.MiddleRight;
                this.sentenceLayout.rightToLeft = true;
            }
        }

        public void SetupWordHolders()
		{
            this.wordHolders = new List<WordPosition>();
			// Fills the list in hierarchy order, so list index matches slot order in the layout.
			this.sentenceLayout.GetComponentsInChildren<WordPosition>(this.wordHolders); // Get all the slots
		}

        /// <summary>
        /// Returns the first non-predetermined slot whose rectangle contains the screen point, or
        /// null if none does.
        /// </summary>
        public WordPosition PosOnHolder(Vector2 pos)
        {
            foreach (WordPosition holder in this.wordHolders)
            {
                if (holder.status != WordPosition.WordPositionStatus.Predetermined &&
                    RectTransformUtility.RectangleContainsScreenPoint((RectTransform)holder.transform, pos, this.guiCam))
                {
                    return holder;
                }
            }
            return null;
        }

		/// <summary>
		/// Returns -1 when the slots are not set up yet or every slot is taken.
		/// </summary>
		public int GetFirstFreePosIndex()
		{
			if (this.wordHolders != null) 
			{
				for (int i = 0; i < this.wordHolders.Count; i++)
				{
					WordPosition holder = this.wordHolders [i];
					if (holder.status == WordPosition.WordPositionStatus.Free)
						return i;
				}
			}
			return -1;
		}

        public WordPosition GetFirstFreePos()
        {
            for (int i = 0; i < this.wordHolders.Count; i++)
            {
                WordPosition holder = this.wordHolders [i];
                if (holder.status == WordPosition.WordPositionStatus.Free)
                    return holder;
            }
            return null;
        }

        /// <summary>
        /// In freestyle mode the sentence counts as ready when the first free slot has index 2 or
        /// higher. For example, with slots filled, filled, free it returns true, but with slots
        /// filled, free it returns false. Otherwise any free slot makes it not ready.
        /// </summary>
        public bool SentenceReady()
        {
            if (this.wordHolders == null || this.wordHolders.Count <= 0)
                return false;

            for (int i = 0; i < this.wordHolders.Count; i++)
            {
                WordPosition holder = this.wordHolders[i];
                if (holder.status == WordPosition.WordPositionStatus.Free)
                    return this.freestyle && (i >= 2);
            }

            return true;   
        }

        /// <summary>
        /// Builds one entry per layout child, using an empty entry for a child with no word. A
        /// separator is added only once the builder has text, so a leading empty slot adds nothing:
        /// slots "", "a", "b" give "a|b".
        /// </summary>
        internal string GetCurrentLoggingSentence()
        {
            Transform trans = this.sentenceLayout.transform;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < trans.childCount; i++)
            {
                Transform child = trans.GetChild(i);
                SentenceTrialObject so = child.GetComponentInChildren<SentenceTrialObject>();
                string word = null;
                if (so != null)
                {
                    word = so.Item.loggingName;
                }
                else
                {
                    word = string.Empty;
                }

                if (builder.Length > 0)
                    builder.Append('|');
				
                builder.Append(word);
            }

            return builder.ToString();
        }

		/// <summary>
		/// Same as the logging form but with plain text; allTargets becomes false when any child
		/// holds no word.
		/// </summary>
		internal string GetCurrentSentence(out bool allTargets)
		{
            Transform trans = this.sentenceLayout.transform;
            StringBuilder builder = new StringBuilder();
			allTargets = true;
            for (int i = 0; i < trans.childCount; i++)
            {
                Transform child = trans.GetChild(i);
                SentenceTrialObject so = child.GetComponentInChildren<SentenceTrialObject>();
                string word = null;
                if (so != null)
                {
                    word = so.Item.PlainText;
                }
                else
                {
					allTargets = false;
                    word = string.Empty;
                }

                if (builder.Length > 0)
                    builder.Append("|");
					
                builder.Append(word);
            }
            return builder.ToString();
		}

        internal IEnumerator RemoveAll(Color highlightColor, DefaultDelegate completeListener)
        {
			Transform trans = this.sentenceLayout.transform;
			this.layoutImage.color = highlightColor;
			
            // Fades the highlight back to white over 0.5 s and waits for it before the slots are
            // emptied.
            GoKitLite.instance.GraphicColorTo(this.layoutImage, 0.5f, Color.white);
			yield return new WaitForSeconds(0.5f);
			
            for (int i = (trans.childCount - 1); i >= 0; i--)
            {
                Transform child = trans.GetChild(i);
                WordPosition holder = child.GetComponent<WordPosition>();
                holder.CurrentText = null;
            }
            if (completeListener != null)
                completeListener();
        }

        /// <summary>
        /// Assumes the model holds one '|'-separated word per layout child and throws otherwise.
        /// Each placed word is compared by position, case-sensitively: with model "le|loup|joue"
        /// and placement "le|joue|loup", slots 1 and 2 turn red and are later emptied, while slot 0
        /// stays.
        /// </summary>
        internal IEnumerator RemoveIncorrect(string modelSentence, DefaultDelegate completeListener)
        {
			Transform trans = this.sentenceLayout.transform;
            string[] modelParts = modelSentence.Split('|');
            if (modelParts.Length != trans.childCount)
                throw new InvalidOperationException("Model word count does not match transform child count");
				
            for (int i = (trans.childCount - 1); i >= 0; i--)
            {
                Transform child = trans.GetChild(i);
                SentenceTrialObject trialObject = child.GetComponentInChildren<SentenceTrialObject>();
                if (trialObject != null)
                { 
                    if (!trialObject.Item.PlainText.Equals(modelParts[i]))
					{
						this.SetDisabledColor(trialObject.draggableText, this.wrongColor);
					}
					else
					{
						this.SetDisabledColor(trialObject.draggableText, Color.white);
					}
					
                }
            }
            
			// Leaves the red marks visible for one second before the wrong words are removed.
			yield return new WaitForSeconds(1f);
			
            for (int i = (trans.childCount - 1); i >= 0; i--)
            {
                Transform child = trans.GetChild(i);
                WordPosition holder = child.GetComponent<WordPosition>();
                SentenceTrialObject trialObject = child.GetComponentInChildren<SentenceTrialObject>();
                if (trialObject != null)
                { 
                    if (!trialObject.Item.PlainText.Equals(modelParts[i]))
					{
						holder.CurrentText = null;
						this.SetDisabledColor(trialObject.draggableText, Color.white);
					}
                }
                else
                    holder.CurrentText = null;
            }
            
			completeListener();
        }
        
        private void SetDisabledColor(DraggableText draggableText, Color color)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back; changing the
            // property's copy alone would have no effect.
            ColorBlock block = draggableText.colors;
            block.disabledColor = color;
            draggableText.colors = block;
        }

        internal void ToggleObject(SentenceTrialObject trialObject)
        {
            // A word that is not in place goes into the first free slot, and a word that is placed
            // is taken out of its slot.
            if (!trialObject.draggableText.InPlace)
            {
                WordPosition firstFreePos = this.GetFirstFreePos();
                if (firstFreePos == null)
                {
                    Debug.LogWarning("No free positions!");
                    return;
                }
                firstFreePos.CurrentText = trialObject;
            }
            else
            {
                WordPosition holder = trialObject.draggableText.Holder;
                if (holder != null)
                {
                    if (this.freestyle)
                    {
                        // Moves the emptied slot to the end of both the layout and the list, so
                        // the filled slots close up and GetFirstFreePos finds the trailing gap.
                        holder.transform.SetAsLastSibling();
                        this.wordHolders.Remove(holder);
                        this.wordHolders.Add(holder);
                    }
                    holder.CurrentText = null;
                }
            }
            this.SentenceUpdated();
        }
        
        private void SentenceUpdated()
        {
            if (this.sentenceUpdatedEvent != null)
                this.sentenceUpdatedEvent.Invoke();
        }

        public void ShowThoughtBubbles(UnityAction onCompleteCall)
        {
            // Bubbles fade in one after another, each taking 0.5 s and starting 0.25 s after the
            // previous one. With three bubbles the delays are 0, 0.25 and 0.5, and bubbleDelay
            // ends at 0.75, which is when the layout fade and then onCompleteCall begin.
            float segment = 0.25f;
            float bubbleTime = 0.5f;
            float bubbleDelay = 0.0f;
            for (int i = 0; i < this.thoughtBubbles.Length; i++)
            {
                GameObject thoughtBubble = this.thoughtBubbles[i];
                thoughtBubble.SetActive(true);
                Image thoughtBubbleImage = thoughtBubble.GetComponent<Image>();
                thoughtBubbleImage.color = new Color(1f,1f,1f,0f);
                GoKitLite.instance.GraphicColorTo(thoughtBubbleImage, bubbleTime, Color.white)
                    .setDelay(bubbleDelay)
                    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                bubbleDelay+=segment;
            }
            
            this.sentenceLayout.gameObject.SetActive(true);
            ((RectTransform)this.sentenceLayout.transform).UIFade(bubbleTime, 0f, 1f, bubbleDelay, onCompleteCall);
        }
        
        /// <summary>
        /// Deactivates every thought bubble and the sentence layout together.
        /// </summary>
        public void HideSpeechBubbles()
        {
            for (int i = 0; i < this.thoughtBubbles.Length; i++)
            {
                this.thoughtBubbles[i].SetActive(false);
            }
            this.sentenceLayout.gameObject.SetActive(false);
        }
    }
}
