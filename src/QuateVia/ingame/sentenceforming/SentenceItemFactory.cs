/*
 * Creates the word tiles for a sentence-forming trial and manages the slots they are dropped into.
 * Selection and distractor items become draggable tiles, and each selection item also adds one
 * slot to the sentence layout. Preview items become fixed, non-interactive words placed straight
 * into an existing slot. Slots are pooled: ResetWordHolders deactivates them and parks them under
 * wordHoldersPool, and AddWordHolder reuses an inactive slot before creating a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.ingame.sentenceforming
{
	public class SentenceItemFactory : UIItemFactory
    {
		[Header("SentenceItemFactory")]
		public SentencePanel sentencePanel;

		[SerializeField]
		private GameObject wordHolderPrefab;
		public Transform wordHoldersPool;

		[SerializeField]
		private Camera itemsCamera;


		public Color selectableColor;
		public Color previewTextColor;

		/// <summary>
		/// Every slot ever created; active slots sit in the sentence layout and inactive ones in
		/// the pool.
		/// </summary>
		private List<GameObject> wordHolders = new List<GameObject>();

		public override BaseTrialObject CreateItem(TrialItem item)
        {
			// MODEL and PREVIEW items are rejected with null here; previews go through
			// AddPreviewItem instead.
			if (item.itemType != ItemType.SELECTION && item.itemType != ItemType.DISTRACTOR)
			{
				Debug.LogWarning("Cannot create item from ItemType " + item.itemType + "(" + item.name + ")");
				return null;
			}
			SentenceTrialObject sentenceItem = (SentenceTrialObject)base.CreateItem(item);
			sentenceItem.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);

			// Restores the interactive state and black text that AddPreviewItem switches to
			// disabled components and the preview color.
			sentenceItem.selectable.image.enabled = true;
			sentenceItem.draggableText.enabled = true;
			sentenceItem.selectable.enabled = true;
			sentenceItem.name = item.name;
			sentenceItem.text.color = Color.black;
			// A tile still marked InPlace is detached from its slot and moved back to its starting
			// position.
			if (sentenceItem.draggableText.InPlace)
            {
				sentenceItem.draggableText.Holder = null;
				sentenceItem.draggableText.ResetPos();
            }
			// Only selection items add a slot, so the number of slots equals the number of words
			// to place, and distractors add none.
			if (item.itemType == ItemType.SELECTION)
            {
				AddWordHolder();
            }
			return sentenceItem;
		}

		/// <summary>
		/// The index is a child position in the sentence layout, so that slot must already exist.
		/// Setting CurrentText parents the tile and marks the slot Used, and the status is then
		/// overwritten with Predetermined.
		/// </summary>
		public void AddPreviewItem(TrialItem item, int index)
        {
			SentenceTrialObject sentenceItem = (SentenceTrialObject)base.CreateItem(item);
			sentenceItem.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);

			sentenceItem.name = item.name;
			sentenceItem.selectable.image.enabled = false;
			sentenceItem.draggableText.enabled = false;
			sentenceItem.selectable.enabled = false;
			sentenceItem.text.color = previewTextColor;
			WordPosition position = sentencePanel.sentenceLayout.transform.GetChild(index).GetComponent<WordPosition>();
			position.CurrentText = sentenceItem;
			position.status = WordPosition.WordPositionStatus.Predetermined;
		}

		public void AddWordHolder()
        {
			GameObject wordHolder = null;
			for(int i = 0; i < wordHolders.Count; i++)
            {
				GameObject holder = wordHolders[i];
				if (!holder.activeSelf)
                {
					wordHolder = holder;
					break;
                }
            }
			if (wordHolder == null)
			{
				wordHolder = Instantiate(wordHolderPrefab);
				wordHolders.Add(wordHolder);
			}
			// SetParent places the slot last among the layout's children, so slots appear in the
			// order they are added.
			wordHolder.transform.SetParent(sentencePanel.sentenceLayout.transform, false);
			wordHolder.SetActive(true);
			wordHolder.transform.GetChild(0).gameObject.SetActive(true);
			
		}

		/// <summary>
		/// Clearing CurrentText first releases any tile the slot holds back to its starting
		/// position.
		/// </summary>
		public void ResetWordHolders()
        {
			for (int i = 0; i < wordHolders.Count; i++)
            {
				GameObject holder = wordHolders[i];
				WordPosition position = holder.GetComponent<WordPosition>();
				position.CurrentText = null;
				holder.SetActive(false);
				holder.transform.SetParent(wordHoldersPool, false);
            }
        }

		public void SetItemsHoldersEnabled(bool value)
        {
			ActiveTrialItemsHolder.gameObject.SetActive(value);
        }
    }
}
