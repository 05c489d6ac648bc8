/*
 * Runs a phonology question trial in one of two modes, set by a module parameter:
 * same-or-different, or odd-one-out. Start reads the parameters, clears leftover UI and subscribes
 * to trial end. GenerateTrial orders the items, builds UI objects for PREVIEW and SELECTION items
 * and queues MODEL sounds as instructions. It then plays the first instruction, whose callback
 * starts PlayItemSequence, which highlights and voices each preview in turn. Clicks pass through
 * ItemClicked: odd-one-out previews become a selection that DoneButtonClicked confirms, other
 * previews replay their sound, and answers go straight to HandleItemClick. Audio clips are cached
 * per item name and sprites per image name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;

namespace QuateVia.ingame.phonologytask
{
    /// <summary>
    /// Trial game UI allows to display trial items in a question task.
    /// Compatible with an InstructionsBackground animator. Rendering depends
    /// on the item's <code>type</code> attribute.
    /// </summary>
    public class PhonologyTaskUI : BaseTrialGame
    {
        #region Module params and game types

        /// <summary>
        /// Keys read through GetModuleParam in Start; each TemplateAttribute names the type its
        /// value is read as.
        /// </summary>
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(TaskType))]
            taskType,

            [TemplateAttribute(typeof(bool))]
            clickablePreviews
        }

        public enum TaskType
        {
            /// <summary>
            /// Player selects if two spoken words are the same or different.
            /// </summary>
            SameOrDifferent,

            /// <summary>
            /// Player selects the odd one out of all displayed words.
            /// </summary>
            SelectOddOneOut
        }

        #endregion

        /// <summary>
        /// Panel for word items.
        /// </summary>
        [Header("Phonology Task UI")]
        [SerializeField]
        private RectTransform itemPanel;

        /// <summary>
        /// Panel for choice (dissyllabic) items.
        /// </summary>
        [SerializeField]
        private RectTransform answerPanel;

        [SerializeField]
        private GameObject doneButton;

        /// <summary>
        /// Rect that is enabled for selected item (hard drag rect)
        /// </summary>
        [SerializeField]
        private RectTransform selectionRect;

        /// <summary>
        /// Stays SameOrDifferent unless the taskType module parameter overrides it in Start.
        /// </summary>
        private TaskType taskType = TaskType.SameOrDifferent;

        private UIItemFactory itemFactory;

        /// <summary>
        /// Map group name to sound collection.
        /// </summary>
        private Dictionary<string, List<AudioClip>> audioClipMap =
            new Dictionary<string, List<AudioClip>>();

        /// <summary>
        /// Created the first time an item needs a sprite other than CORRECT or WRONG, and kept for
        /// the component's lifetime. A null stored for an image is loaded again the next time that
        /// image is needed.
        /// </summary>
        private Dictionary<string, Sprite> spriteMap;

        [Header("Preview button colors")]
        [SerializeField]
        private ColorBlock previewButtonColors = default(ColorBlock);

        /// <summary>
        /// PREVIEW objects in trial order; PlayItemSequence plays them in this order.
        /// </summary>
        private List<UITrialObject> soundItems = new List<UITrialObject>();

        /// <summary>
        /// Every PREVIEW and SELECTION object built for the current trial; OnTrialFinished returns
        /// them to the factory pool holder.
        /// </summary>
        private List<UITrialObject> itemObjects = new List<UITrialObject>();

        /// <summary>
        /// Default colors from prefab.
        /// </summary>
        private ColorBlock defaultButtonColors;

        /// <summary>
        /// Selected item UI object.
        /// </summary>
        /// <remarks>Only relevant in levels with selection mode</remarks>
        private UITrialObject selectedItem;

        /// <summary>
        /// True from GenerateTrial until PlayItemSequence finishes; while set, odd-one-out previews
        /// cannot be selected.
        /// </summary>
        private bool trialSequencePlaying;

        /// <summary>
        /// When true, previews are left interactable after the sequence so they can be clicked
        /// again.
        /// </summary>
        private bool clickablePreviews = true;

        [Header("Default icons")]
        [SerializeField]
        private Sprite correctSprite;

        [SerializeField]
        private Sprite wrongSprite;

        /// <summary>
        /// The ODW game ID loads its named testing level. Any other ID, or a failed lookup, falls
        /// back to a built-in SameOrDifferent level of two groups, each with previews and
        /// correct/wrong answers, with itemOccurs set to 3.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel testLevel = null;
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.ODW:
                    testLevel = GameLevels.Instance.GetLevel("Testing:SelectOddOneOut", true);
                    break;
            }

            if (testLevel == null)
            {
                testLevel = new GameLevel("SameOrDifferent");
                testLevel.contentRawData.Add("group:");
                testLevel.contentRawData.Add("kiulu sound=\"kiulu\" image=\"graphics/colours/col_circle_blue\" itemType=\"PREVIEW\"");
                testLevel.contentRawData.Add("kirsikka sound=\"kirsikka\"  image=\"graphics/colours/col_circle_red\" itemType=\"PREVIEW\"");
                testLevel.contentRawData.Add("astronautti  image=\"graphics/colours/col_circle_yellow\" itemType=\"PREVIEW\"");
                testLevel.contentRawData.Add("correct image=\"CORRECT\" text=\"Kyllä, sanat ovat samanlaiset.\"");
                testLevel.contentRawData.Add("wrong image=\"WRONG\" text=\"Ei, sanat ovat erilaiset.\" target=\"true\"\n");
                testLevel.contentRawData.Add("group:");
                testLevel.contentRawData.Add("kissa sound=\"kissa\" text=\"\" image=\"graphics/colours/col_circle_blue\" itemType=\"PREVIEW\"");
                testLevel.contentRawData.Add("kissa sound=\"kissa\" text=\"\" image=\"graphics/colours/col_circle_red\" itemType=\"PREVIEW\"");
                testLevel.contentRawData.Add("correct image=\"CORRECT\" text=\"Juu\" target=\"true\"");
                testLevel.contentRawData.Add("wrong image=\"WRONG\" text=\"Ehei\"");
                testLevel.settings.adaptationSettings.AddAdaptationParam(
                    GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
            }

            ApplyFeedbackTestSettings(testLevel);

            return testLevel;
        }

        protected override void Start()
        {
            base.Start();

            // The current field value is passed as the default used when the level sets no
            // parameter.
            taskType = GetModuleParam(ModuleParams.taskType, taskType);

            clickablePreviews = GetModuleParam(ModuleParams.clickablePreviews, clickablePreviews);

            // An explicit cast, so it throws InvalidCastException if the factory is of another
            // type.
            itemFactory = (UIItemFactory) trialItemFactory;

            // Kept so SELECTION answer buttons get the prefab colours back after being reused as
            // previews.
            defaultButtonColors = itemFactory.ItemPrefab.GetComponent<Button>().colors;

            // Delete any leftover items
            for (int i = itemPanel.childCount - 1; i >= 0; i--)
                DestroyImmediate(itemPanel.GetChild(i).gameObject);
            // Iterates in reverse because DestroyImmediate removes a child at once and would shift
            // the later indices; the done button is the one child kept.
            for (int i = answerPanel.childCount - 1; i >= 0; i--)
            {
                if (answerPanel.GetChild(i).gameObject != doneButton)
                    DestroyImmediate(answerPanel.GetChild(i).gameObject);
            }

            doneButton.SetActive(false);

            // OnTrialFinished runs at the end of every trial to return this trial's item objects
            // to the pool.
            trialBehaviour.trialEvents.TrialFinishedEvent += OnTrialFinished;
            
            if (taskType == TaskType.SelectOddOneOut)
            {
                // Spacing needed for almost all odd one out tasks
                itemPanel.GetComponent<FlowLayoutGroup>().Spacing = 50;
            }

            // Hidden until an odd-one-out preview is selected.
            selectionRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// Parents with worldPositionStays false, so the pooled objects keep their local layout
        /// values.
        /// </summary>
        private void OnTrialFinished()
        {
            foreach (UITrialObject uiObject in itemObjects)
            {
                uiObject.transform.SetParent(itemFactory.ItemsPoolHolder, false);
            }

            doneButton.SetActive(false);
        }
        
        /// <summary>
        /// items refers to the same list as activeTrial.Items, so the removal and the shuffle
        /// change the trial's own list. Selection items are appended after the shuffled rest in
        /// their original order: [SEL a, PRE b, PRE c, SEL d] becomes [b and c in random order, a,
        /// d].
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Safety against duplicate selection items
            List<TrialItem> items = activeTrial.Items;

            List<TrialItem> selectionItems =
                items.FindAll(i => i.itemType == ItemType.SELECTION);
            activeTrial.Items.RemoveAll(i => i.itemType == ItemType.SELECTION);

            items.Shuffle();

            items.AddRange(selectionItems);
            
            // Shown only in odd-one-out mode, and disabled until a preview is selected in
            // ItemClicked.
            doneButton.SetActive(taskType == TaskType.SelectOddOneOut);
            doneButton.GetComponent<Button>().interactable = false;

            selectionRect.gameObject.SetActive(false);
            selectedItem = null;

            // The canvas may have been disabled by OnSetTrialItemsVisible(false) during the
            // previous trial.
            Canvas canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();

            // Make items reappear if disabled
            if (canvas != null)
                canvas.enabled = true;

            List<TMP_Text> itemTexts = new List<TMP_Text>(items.Count);
            List<TMP_Text> previewTexts = new List<TMP_Text>(items.Count);

            soundItems.Clear();
            itemObjects.Clear();

            foreach (TrialItem item in items)
            {
                // Resolves each image against the level's image folder before the item objects are
                // built.
                item.FindImage(adaptation.levelSettings.trialSettings.imageFolder);

                if (item.itemType == ItemType.SELECTION ||
                    item.itemType == ItemType.PREVIEW)
                {
                    // Workaround: Have to remove sprite name to create item without it
                    string imageHolder = item.Image;
                    // The image is put back after creation, and the sprite is assigned below by
                    // hand.
                    item.Image = null;

                    UITrialObject itemObj =
                        itemFactory.CreateItem(item) as UITrialObject;

                    // Pooled objects can come back faded, with layout off or still pulsing, so all
                    // three are reset here.
                    itemObj.GetComponent<CanvasGroup>().alpha = 1;

                    itemObj.GetComponent<LayoutGroup>().enabled = true;
                    itemObj.gameObject.StopPulseAnimation();

                    itemObjects.Add(itemObj);

                    // Clears listeners left from earlier use of the pooled object; the lambda
                    // captures this item's object.
                    Button button = itemObj.GetComponentInChildren<Button>();

                    // Alter button colors and setup appropriately
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => ItemClicked(itemObj));

                    // Answers go to the answer panel with the prefab colours, and previews stay in
                    // the item panel with the preview colours and have their sounds initialized.
                    if (item.itemType == ItemType.SELECTION)
                    {
                        itemObj.transform.SetParent(answerPanel, false);
                        
                        button.colors = defaultButtonColors;
                    }
                    else if (item.itemType == ItemType.PREVIEW)
                    {
                        // Workaround: Initialize item sounds as they are handled
                        // separately from group sounds
                        PhonologyTest.InitializeTrialSounds(item);

                        soundItems.Add(itemObj);

                        button.colors = previewButtonColors;
                    }

                    // Enable buttons
                    button.interactable = item.itemType == ItemType.SELECTION;

                    item.Image = imageHolder;
                    if (!string.IsNullOrEmpty(imageHolder))
                    {
                        // CORRECT and WRONG are reserved image names compared case-insensitively
                        // and mapped to the serialized sprites; any other name is loaded through
                        // spriteMap.
                        if (imageHolder.EqualsIgnoreCase("CORRECT"))
                        {
                            itemObj.itemImage.sprite = correctSprite;
                        }
                        else if (imageHolder.EqualsIgnoreCase("WRONG"))
                        {
                            itemObj.itemImage.sprite = wrongSprite;
                        }
                        else
                        {
                            Sprite sprite = null;

                            if (spriteMap == null)
                            {
                                spriteMap = new Dictionary<string, Sprite>();
                            }
                            else
                            {
                                spriteMap.TryGetValue(imageHolder, out sprite);
                            }

                            if (sprite == null)
                            {
                                sprite = ResourceList.Instance.GetSprite(imageHolder);

                                spriteMap[imageHolder] = sprite;
                            }

                            itemObj.itemImage.sprite = sprite;
                        }

                        itemObj.itemImage.gameObject.SetActive(true);
                    }

                    // Preview and answer texts are normalized as two separate groups, so each
                    // group gets a size of its own.
                    if (!string.IsNullOrEmpty(item.RichText))
                    {
                        if (item.itemType == ItemType.PREVIEW)
                            previewTexts.Add(itemObj.text);
                        else
                            itemTexts.Add(itemObj.text);
                    }
                }
                else if (item.itemType == ItemType.MODEL)
                {
                    // Workaround: Initialize trial audio for every sound
                    activeTrial.AddSoundInstruction(PhonologyTest.InitializeTrialSounds(item));
                }
            }

            // Done before LayoutAdjuster is fixed
            LayoutRebuilder.ForceRebuildLayoutImmediate(itemPanel);
            // Both panels are rebuilt synchronously so the newly parented items are laid out this
            // frame, before their text sizes are normalized.
            LayoutRebuilder.ForceRebuildLayoutImmediate(answerPanel);

            ItemTextResizer.NormalizeTextSizeTMP(itemTexts);
            ItemTextResizer.NormalizeTextSizeTMP(previewTexts);

            trialSequencePlaying = true;
            // Plays instruction 0; its completion callback starts the preview sequence.
            PlayTrialInstruction(0, TrialInstructionPlayed);

            return items;
        }

        private void TrialInstructionPlayed(QueuedSound sound)
        {
            StartCoroutine(PlayItemSequence());
        }

        /// <summary>
        /// Sets levelAnimPlaying, which stops same-or-different previews from being replayed, and
        /// clears it at the end together with trialSequencePlaying. Each preview is lit white and
        /// made interactable while its sound plays or while the one-second default wait runs.
        /// Afterwards it is restored to the preview colours and made non-interactable again.
        /// </summary>
        private IEnumerator PlayItemSequence()
        {
            levelAnimPlaying = true;
            
            // Audio file doesn't exist, use default interval
            WaitForSeconds defaultWait = new WaitForSeconds(1f);

            yield return new WaitForSeconds(0.25f);

            foreach (UITrialObject itemObj in soundItems)
            {
                Button button = itemObj.GetComponent<Button>();

                CanvasGroup canvasGroup = itemObj.GetComponent<CanvasGroup>();
                // Lets the current preview ignore the settings of parent CanvasGroups while it
                // plays, so it stays visible and interactive on its own.
                canvasGroup.ignoreParentGroups = true;

                ColorBlock buttonColors = button.colors;
                buttonColors.highlightedColor = buttonColors.pressedColor = buttonColors.normalColor = Color.white;

                button.colors = buttonColors;
                
                button.interactable = true;

                // Play item sounds if available, otherwise wait the default interval
                if (itemObj.Item.HasItemSound)
                {
                    // Waiting on the nested coroutine keeps each preview's sounds from overlapping
                    // the next ones.
                    yield return StartCoroutine(PlaySounds(itemObj.Item.name, itemObj.Item.ItemSounds));
                }
                else
                {
                    yield return defaultWait;
                }

                button.colors = previewButtonColors;
                button.interactable = false;
                canvasGroup.ignoreParentGroups = false;
            }

            // Make previews clickable again
            if (clickablePreviews)
            {
                foreach (UITrialObject itemObj in soundItems)
                {
                    itemObj.GetComponent<Button>().interactable = true;
                }
            }

            trialSequencePlaying = false;

            levelAnimPlaying = false;
        }

        /// <summary>
        /// Replays one preview for same-or-different clicks, holding levelAnimPlaying so further
        /// preview clicks are ignored until it finishes.
        /// </summary>
        private IEnumerator PlayItem(TrialItem item)
        {
            levelAnimPlaying = true;

            yield return StartCoroutine(PlaySounds(item.name, item.ItemSounds));

            levelAnimPlaying = false;
        }

        /// <summary>
        /// Clips are loaded once per item name and cached, so items that share a name share the
        /// first loaded clips. The coroutine yields each frame until the sound engine's completion
        /// callback clears soundPlaying.
        /// </summary>
        private IEnumerator PlaySounds(string item, RandomSound[] sounds)
        {
            List<AudioClip> clips = GetCachedSounds(item);

            if (clips == null)
            {
                clips = BaseSoundEngine.LoadClips(sounds);
                audioClipMap[item] = clips;
            }

            bool soundPlaying = true;

            trialSoundEngine.QueueSounds(clips, s => { soundPlaying = false; });

            while (soundPlaying) yield return null;
        }

        /// <summary>
        /// Returns null when no clips have been cached under that name.
        /// </summary>
        private List<AudioClip> GetCachedSounds(string item)
        {
            List<AudioClip> clips = null;
            audioClipMap.TryGetValue(item, out clips);

            return clips;
        }
        
        /// <summary>
        /// Set the visibility of items. This can be used for
        /// making items disappear after sequence and appear again.
        /// </summary>
        public void OnSetTrialItemsVisible(bool visible)
        {
            // Does nothing when ItemsGroup has no Canvas component.
            Canvas canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            
            if (canvas != null)
                canvas.enabled = visible;
        }

        /// <summary>
        /// Called when player confirms selected item in new selection UI, basically invoked
        /// when the equivalent of clicking an item button is performed.
        /// </summary>
        public void DoneButtonClicked()
        {
            // Player can have selected an item
            if (selectedItem != null)
            {
                HandleItemClick(selectedItem);

                doneButton.GetComponent<Button>().interactable = false;
                
                selectionRect.gameObject.SetActive(false);
                selectedItem = null;
            }
        }

        /// <summary>
        /// Called when an item has been clicked.
        /// </summary>
        private void ItemClicked(UITrialObject trialObject)
        {
            // A preview click depends on the mode: in odd-one-out it selects the preview, and in
            // same-or-different it replays the preview's sound when nothing is animating. Any
            // other item type counts as an answer.
            if (trialObject.Item.itemType == ItemType.PREVIEW)
            {
                if (taskType == TaskType.SelectOddOneOut)
                {
                    // This prevents a bug that is caused by clicking a another
                    // button while change playback is running
                    if (trialSequencePlaying)
                    {
                        return;
                    }

                    RectTransform rectTransform = trialObject.transform as RectTransform;

                    // This assumes that the RT rotation is (0, 0, 0)
                    selectionRect.position = trialObject.transform.position;
                    selectionRect.SetSizeWithCurrentAnchors(
                        RectTransform.Axis.Horizontal,
                        LayoutUtility.GetPreferredWidth(rectTransform));
                    selectionRect.SetSizeWithCurrentAnchors(
                        RectTransform.Axis.Vertical,
                        LayoutUtility.GetPreferredHeight(rectTransform));

                    selectionRect.gameObject.SetActive(true);

                    doneButton.GetComponent<Button>().interactable = true;
                    
                    selectedItem = trialObject;
                    
                    // Stops any coroutine running on this component and any sound already playing
                    // before the selected preview's cached clips are queued.
                    StopAllCoroutines();
                    trialSoundEngine.StopAllSounds(true);

                    // Clicking on previews in OddOneOut mode is allowed
                    if (selectedItem.Item.HasItemSound)
                    {
                        trialSoundEngine.QueueSounds(
                            GetCachedSounds(selectedItem.Item.name));
                    }
                }
                // Allow clicking previews to play sound on SameORDifferent type only
                else if (!levelAnimPlaying &&
                    trialObject.Item.HasItemSound)
                {
                    StartCoroutine(PlayItem(trialObject.Item));
                }
            }
            else
                HandleItemClick(trialObject);
        }

        /// <summary>
        /// Stops all sounds and reports the click to itemBehaviour as an event whose sender is the
        /// clicked object. The generic click effect plays only when neither correct nor wrong trial
        /// feedback is configured.
        /// </summary>
        private void HandleItemClick(UITrialObject trialObject)
        {
            trialSoundEngine.StopAllSounds(true);

            BaseEvent resultEvent = new BaseEvent();
            resultEvent.sender = trialObject.gameObject;

            itemBehaviour.ItemClicked(resultEvent);

            if (!trialBehaviour.feedback.HasCorrectTrialFeedback &&
                !trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                SoundEngine.Instance.PlayClickEffect();
            }
        }
        
        /// <summary>
        /// Also clears any odd-one-out selection so it does not carry into the next trial.
        /// </summary>
        protected override void CancelTrial()
        {
            base.CancelTrial();

            selectionRect.gameObject.SetActive(false);
            selectedItem = null;
        }
    }
}
