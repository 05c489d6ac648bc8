/*
 * Runs a word-forming trial in which the player fills a row of answer slots with letter or
 * syllable blocks, either by moving blocks or by typing their characters. GenerateTrial sorts the
 * trial's items into model, instruction and block parts and works out the correct part order. It
 * then builds physics-driven block objects and a centred row of slots, and pre-places any preview
 * parts. Blocks move between the shared choiceObjects and answer lists through MoveToAnswerSlot
 * and FreeSlot, which switch gravity, layer, collision ignoring, the "inslot" flag and a joint
 * anchored to the slot. Once every slot holds a block, the answer is checked automatically or
 * through the apply button and reported to the adaptation. The trial then either ends or sends
 * wrong parts home with feedback sounds; keyboard input, resolution changes and cancellation all
 * act on the same lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.utils;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace QuateVia.ingame
{
    public class BaseWritingGame : BaseTrialGame
    {
        /// <summary>
        /// Logical y coordinate given to the slot holder, so the whole answer row sits below the
        /// choice blocks, which are placed at logical y 0.1.
        /// </summary>
        private const float SLOT_Y_POSITION = -0.4f;
        private const float BLOCK_OFFSET = 0.5f;
        [Header("BaseWritingGame")]

        /// <summary>
        /// Contains slots with empty slot icon
        /// slot background is specified in prefab
        /// icon is specified per trial as it can change
        /// </summary>
        public GameObject emptySlotPrefab;

        /// <summary>
        /// GenerateTrial resets this to 1.25 seconds at the start of every trial and raises it to
        /// 2.5 when the trial has a postview item.
        /// </summary>
        protected internal double startTrialWait;

        protected internal bool lastKeyWasBackSpace;
        protected internal bool lastKeyWasEnter;
        protected internal double backSpaceDelay = 0.5;
        /// <summary>
        /// answerSlots and answer are parallel lists: answer[i] is the block attached to
        /// answerSlots[i], or null while that slot is empty. GenerateTrial adds one null entry per
        /// slot, and the icon slot is kept out of both lists.
        /// </summary>
        public readonly IList<GameObject> answerSlots = new List<GameObject>();
        public readonly IList<WordFormingItem> answer = new List<WordFormingItem>();
        /// <summary>
        /// Collects the text component of every block in a trial so their font sizes can be
        /// normalized together; it is cleared straight after that.
        /// </summary>
        private readonly System.Collections.Generic.List<TMP_Text> tmpList = new System.Collections.Generic.List<TMP_Text>();

        /// <summary>
        /// The trial's parts in the order they must appear in the slots, indexed like answer.
        /// Preview parts are moved back to their original index.
        /// </summary>
        private List<TrialItem> correctPartsOrder;

        /// <summary>
        /// When true, filling the last slot checks the answer at once. When false, the apply button
        /// is shown and checking waits for ApplyButtonPressed.
        /// </summary>
        private bool applyAnswerAutomatically = true;
        /// <summary>
        /// Gates the branch of HandleBackSpace that undoes the most recent choice; it is reset to
        /// false whenever a trial ends or the last choice is taken back.
        /// </summary>
        private bool dontAllowBackSpace;

        private GameObject slotHolder;
        /// <summary>
        /// Reusable answer slots: CreateSlot takes the first inactive one before instantiating a
        /// new prefab copy.
        /// </summary>
        private List<GameObject> slotPool;
        public Sprite iconBackground;
        /// <summary>
        /// Holds the slot that shows the model's icon; it is created outside the pool and destroyed
        /// when a trial is cancelled or ends as wrong.
        /// </summary>
        public GameObject iconHolder;

        [Space]
        public Button applyButton;

        /// <summary>
        /// When true, slots fill from the last index backwards and GetAnswer reads the answer list
        /// from the end.
        /// </summary>
        private bool rightToLeft;
        /// <summary>
        /// When true, parts already in the right slot stay locked there after a wrong answer;
        /// otherwise every placed part is sent home.
        /// </summary>
        private bool lockCorrectWordParts;

        // Play wrong word part, correct word part and then target word
        private bool playWrongWordSound;
        /// <summary>
        /// Keeping one delegate instance means OnDisable detaches exactly the listener that
        /// OnEnable attached.
        /// </summary>
        private DefaultDelegate resolutionChangeDelegate;
        /// <summary>
        /// The aspect ratio at the last rescale; ResolutionChanged scales by the ratio of the new
        /// aspect to this value.
        /// </summary>
        private float previousAspectRatio;

        /// <summary>
        /// Realtime at trial generation; the response time sent to the adaptation is measured from
        /// here.
        /// </summary>
        private float trialStartTime;

        /// <summary>
        /// Blocks use trialItemsLayer while free and switch to slotItemsLayer while attached to a
        /// slot.
        /// </summary>
        internal int trialItemsLayer;
        internal int slotItemsLayer;

        /// <summary>
        /// Blocks not currently in a slot. MoveToAnswerSlot removes a block from this list and
        /// FreeSlot adds it back; HandleCharacter and FindBlock only search this list.
        /// </summary>
        public readonly IList<WordFormingItem> choiceObjects = new List<WordFormingItem>();

        /// <summary>
        /// Stack of blocks placed with answer checking enabled, most recent last, so Backspace can
        /// take back choices in reverse order.
        /// </summary>
        private readonly IList<WordFormingItem> lastChosenObjects = new List<WordFormingItem>();
        /// <summary>
        /// These three sounds are created only when playWrongWordSound is on, and stay null
        /// otherwise.
        /// </summary>
        private RandomSound wrongSoundInstructionPart1;
        private RandomSound wrongSoundInstructionPart2;
        private RandomSound wrongSoundCannotPlayWord;

        public RandomSound correctInstruction;
        /// <summary>
        /// Tint for preview blocks; all other blocks are reset to white in InitBlockItem.
        /// </summary>
        public Color previewBlockColor = Color.grey;

        /// <summary>
        /// Optional sound to play before playing the actual word.
        /// Intended e.g. for "Listen carefully to the word before typing it out"
        /// </summary>
        private AudioClip letsplaySound;

        /// <summary>
        /// Reads the module parameters once per component, sets the apply button's visibility,
        /// creates the feedback instructions and loads the optional lets-play clip.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            trialItemsLayer = LayerMask.NameToLayer("Trial Items");
            slotItemsLayer = LayerMask.NameToLayer("Clipped");
            resolutionChangeDelegate = ResolutionChanged;
            // Baseline for the first ResolutionChanged call.
            previousAspectRatio = Camera.main.aspect;
            rightToLeft = GetModuleParam(ModuleParams.RightToLeft, false);
            lockCorrectWordParts = GetModuleParam(ModuleParams.lockCorrectWordParts, true);
            // The field's own value, false unless set, is the default, so without the parameter
            // the wrong-word sound sequence stays off.
            playWrongWordSound = GetModuleParam(ModuleParams.playWrongWordSound, playWrongWordSound);
            applyAnswerAutomatically = GetModuleParam(ModuleParams.applyAnswerAutomatically, applyAnswerAutomatically);
            if (applyAnswerAutomatically)
            {
                applyButton.gameObject.SetActive(false);
            }
            else
            {
                applyButton.gameObject.SetActive(true);
            }

            if (playWrongWordSound)
            {
                correctInstruction = SoundInstructor.CreateInstruction(InstructionSound.wordFormCorrect);
                wrongSoundInstructionPart1 = SoundInstructor.CreateInstruction(InstructionSound.WFButYouWrote);
                wrongSoundInstructionPart2 = SoundInstructor.CreateInstruction(InstructionSound.WFCorrectWordWas);
                wrongSoundCannotPlayWord = SoundInstructor.CreateInstruction(InstructionSound.WFNotQuite);
                // With no dedicated "cannot play word" sound, the "correct word was" sound is used
                // in its place.
                if (wrongSoundCannotPlayWord == null)
                {
                    wrongSoundCannotPlayWord = wrongSoundInstructionPart2;
                }
            }

            string clipPath = null;
            // A null default means that when the parameter is missing no clip is loaded and the
            // instruction plays directly.
            clipPath = GetModuleParam(ModuleParams.letsPlaySound, clipPath);
            if (clipPath != null)
            {
                letsplaySound = BaseSoundEngine.LoadClip(clipPath);
            }

            // The pool starts empty; the capacity of 4 is only the list's initial size and it
            // grows as needed.
            slotPool = new List<GameObject>(4);
        }

        /// <summary>
        /// Used as the callback when the lets-play clip is queued, so the trial instruction is
        /// started from that callback and not immediately.
        /// </summary>
        private void SoundEvent(QueuedSound sound)
        {
            PlayTrialInstruction(0,null,false);
        }


        /// <summary>
        /// Builds a fixed test level for the current game ID, with adaptation, sound folder and
        /// module settings plus raw content lines that the level parses into trials.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel testLevel = null;
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.LukiSYLE7:
                    testLevel = new GameLevel("WordForming");
                    testLevel.settings.instructionSettings.instructionSounds =
                        "sound/kirjoitetaan sound/kestotehtävä/instruction";
                    testLevel.settings.trialSettings.soundFolder = "sound";
                    testLevel.settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationWritingAdaptation;
                    testLevel.settings.trialSettings.imageFolder = "kestokuvat";
                    testLevel.settings.adaptationSettings.AddAdaptationParam(AuditoryDurationWritingAdaptation.AdaptationParams.endInstructionSound, "sound/kestotehtävä/end_instruction");
                    testLevel.settings.moduleSettings.AddModuleParam(ModuleParams.playWrongWordSound,true);
                    testLevel.AddContentRawData("file:levels/kestoerottelu");
                    break;
                case GameID.Ekapeli_Alku:
                case GameID.EkapeliAlkuDemo:
                    testLevel = new GameLevel("WordForming_MissingSyllable");
                    testLevel.settings.adaptationSettings.adaptation = AdaptationType.WritingMissingPartAdaptation;
                    testLevel.settings.adaptationSettings.AddAdaptationParam(WritingMissingPartAdaptation.AdaptationParams.missingPartType, "syllable");
                    testLevel.settings.adaptationSettings.AddAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.indexName, "MissingSyllableWriting");
                    testLevel.settings.adaptationSettings.AddAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.maxDistractors, 0);
                    testLevel.contentRawData.Add("hy-vä");
                    testLevel.contentRawData.Add("tul-li");
                    testLevel.contentRawData.Add("öi-sin");
                    testLevel.contentRawData.Add("touk-ka");
                    testLevel.contentRawData.Add("pa-ka-ta");
                    testLevel.contentRawData.Add("po-ruk-ka");
                    testLevel.contentRawData.Add("pui-ja-ta");
                    testLevel.contentRawData.Add("tie-työ-maa");
                    break;
                case GameID.SYLE3:
                case GameID.SYE3:
                    testLevel = new GameLevel("WordForming-Game");
                    testLevel.contentRawData.Add("ech* e ll e*");
                    testLevel.contentRawData.Add("ech* e ll e*");
                    testLevel.contentRawData.Add("ech* e ll e*");

                    testLevel.contentRawData.Add("i t* e mi* t");
                    testLevel.contentRawData.Add("i t* e mi* t");
                    testLevel.contentRawData.Add("i t* e mi* t");

                    testLevel.contentRawData.Add("il* ador* e[il_adore] | es ent");
                    testLevel.contentRawData.Add("il* ador* e | es ent");
                    testLevel.contentRawData.Add("il* ador* e | es ent");

                    testLevel.contentRawData.Add("ch a r |");

                    break;
                default:
                // This default test level turns automatic applying off, so its trials are
                // submitted through the apply button.
                testLevel = new GameLevel("WordForming");
                testLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                testLevel.settings.moduleSettings.AddModuleParam(ModuleParams.applyAnswerAutomatically, false);

                testLevel.contentRawData.Add("ch a r |");
                testLevel.contentRawData.Add("n a t u* r* e* | u");
                testLevel.contentRawData.Add("p,u,u | b,n");
                testLevel.contentRawData.Add("vank,ku,rit | van,vak,ri");
                testLevel.contentRawData.Add("su si");
                testLevel.contentRawData.Add("aa si");
                testLevel.contentRawData.Add("ai sa");
                testLevel.contentRawData.Add("si su");
                testLevel.contentRawData.Add("su si koi ra");

                break;
        }
            // Whichever level was built receives the test feedback settings before it is returned.
            ApplyFeedbackTestSettings(testLevel);
            return testLevel;
        }

        /// <summary>
        /// Keys read in Awake through GetModuleParam; each TemplateAttribute gives the value type
        /// expected for that key.
        /// </summary>
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(bool))]
            RightToLeft,
            [TemplateAttribute(typeof(bool))]
            lockCorrectWordParts,
            [TemplateAttribute(typeof (bool))]
            playWrongWordSound,
            [TemplateAttribute(typeof(string))]
            letsPlaySound,
            [TemplateAttribute(typeof(bool))]
            applyAnswerAutomatically,
        }

        /// <summary>
        /// Gets the last item the player chose.
        /// </summary>
        public WordFormingItem lastChosenObject { get; set; }

        /// <summary>
        /// Builds one trial: classifies items, queues the instruction, creates and lays out blocks
        /// and slots, pre-places previews and finally enables interaction. The list returned is the
        /// normalized trial's items.
        /// </summary>
        protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial()
        {
            // Blocks from the previous trial must not remain as choices, because HandleCharacter
            // and FindBlock search this list.
            choiceObjects.Clear();

            trialStartTime = Time.realtimeSinceStartup;

            // The apply button stays visible but disabled until MoveToAnswerSlot finds every slot
            // filled.
            if (!applyAnswerAutomatically)
            {
                applyButton.interactable = false;
                applyButton.gameObject.SetActive(true);
            }

            // Reset for every trial, since the postview case below raises it.
            startTrialWait = 1.25;
            // The trial is normalized first, and all later item reads use the normalized version.
            activeTrial = WordFormifyTool.WordFormifyTrial(activeTrial);
            // The first item is the fallback model; any item of type MODEL found in the loop
            // replaces it.
            TrialItem model = activeTrial.Items[0];
            TrialItem postView = null;

            List<TrialItem> parts = new List<TrialItem>();
            foreach (var item in activeTrial.Items)
            {
                if (item.itemType == ItemType.MODEL)
                {
                    model = item;
                    continue;
                }

                if (item.itemType == ItemType.POSTVIEW)
                {
                    postView = item;
                    continue;
                }

                // Preview and selection items both become parts of the word. Preview items are
                // also made unclickable, because they are placed in their slot automatically.
                if (item.itemType == ItemType.PREVIEW || item.itemType == ItemType.SELECTION)
                {
                    parts.Add(item);
                }

                if (item.itemType == ItemType.PREVIEW)
                {
                    item.canClick = false;
                }
            }
            // The model is always marked as a target.
            if (!model.isTarget)
            {
                model.isTarget = true;
            }
            // Orders the parts so that their texts spell the first target's plain text; if no
            // order is found, a warning and the parts list are logged.
            correctPartsOrder = WordFormifyTool.SortCorrectItemOrder(activeTrial.firstTarget.PlainText, parts);
            if (correctPartsOrder == null)
            {
                Debug.LogWarning("Didn't find correct order for items:");
                parts.PrintList();
            }
            // With no instruction in the trial, the model's own sound from the level's sound
            // folder becomes the instruction, so the player hears the word to write.
            if (activeTrial.GetInstructionCount() == 0)
            {
                model.SoundFolder = adaptation.levelSettings.trialSettings.soundFolder;
                model.InitItemSound();
                if (!model.HasItemSound)
                {
                    Debug.LogWarning("Could not find sound for " + model.PlainText);
                }
                else
                {
                    activeTrial.AddSoundInstruction(model.ItemSounds);
                }
            }
            // With a lets-play clip, the trial instruction follows it through SoundEvent; without
            // one, the instruction plays at once.
            if (letsplaySound != null)
            {
                trialSoundEngine.QueueSound(letsplaySound, SoundEvent);
            }
            else
            {
                PlayTrialInstruction();
            }

            Instruction = null;

            Sprite iconSprite = null;

            // Optional images and instructions (e.g. "This is an instruction") can in principle be plain (e.g. /i/) or normalized (e.g. /hi/) - that doesn't matter
            List<TrialItem> items = new List<TrialItem>();
            // Splits items again: a MODEL item only supplies the optional icon sprite, an
            // INSTRUCTION item is stored in Instruction, and every other item becomes a block.
            for (int i = 0; i < activeTrial.Items.Count; i++)
            {
                if (activeTrial.Items[i].itemType == ItemType.MODEL)
                {
                    if (!String.IsNullOrEmpty(activeTrial.Items[i].Image))
                    {
                        iconSprite = ResourceList.Instance.GetSprite(activeTrial.Items[i].Image);
                    }
                }
                else if (activeTrial.Items[i].itemType == ItemType.INSTRUCTION)
                {
                    Instruction = activeTrial.Items[i];
                }
                else
                {
                    items.Add(activeTrial.Items[i]);
                }
            }

            // Create block items from letters
            PositioningItemFactory itemFactory = trialItemFactory as PositioningItemFactory;
            // Creates one block object per item in a single line; clicks on any block are routed
            // to itemBehaviour.ItemClicked.
            List<BaseTrialObject> itemObjects = itemFactory.GenerateLineTrial(new Trial { Items = items }, 0, itemBehaviour.ItemClicked);
            // Moves each preview part back to its original index. For example, with order [A, P,
            // B] where P is a preview with originalIndex 0, the swap at i = 1 gives [P, A, B], so
            // P's slot matches its position in the source data.
            for (int i = 0; i < correctPartsOrder.Count; i++)
            {
                TrialItem part = correctPartsOrder[i];
                if (part.itemType == ItemType.PREVIEW && i != part.originalIndex)
                {
                    TrialItem temp = correctPartsOrder[i];
                    correctPartsOrder[i] = correctPartsOrder[part.originalIndex];
                    correctPartsOrder[part.originalIndex] = temp;
                }
            }

            // Every created block is reset, registered as a choice and given a sorting order equal
            // to its creation index.
            for (int i = 0; i < itemObjects.Count; i++)
            {
                WordFormingItem itemObject = (WordFormingItem)itemObjects[i];
                TrialItem item = itemObject.Item;

                InitBlockItem(itemObject, item);
                choiceObjects.Add(itemObject);

                tmpList.Add(itemObject.text);
                itemObject.DefaultSortingOrder = i;
            }

            // The slot holder is looked up by name or created once, then cached in the field for
            // later trials.
            if (slotHolder == null)
            {
                slotHolder = GameObject.Find(SLOT_HOLDER_NAME);
                if (slotHolder == null)
                {
                    slotHolder = new GameObject(SLOT_HOLDER_NAME);
                }
            }

            answerSlots.Clear();
            answer.Clear();
            IList<TrialItem> partsWithoutDistractors = new List<TrialItem>();
            foreach (TrialItem item in parts)
            {
                if (item.itemType == ItemType.DISTRACTOR)
                {
                    continue;
                }
                partsWithoutDistractors.Add(item);
            }
            // One answer slot per part that is not a distractor.
            int slotCount = partsWithoutDistractors.Count;

            // An icon takes an extra position at the left end of the row, but it is not an answer
            // slot.
            int iconCount = slotCount;
            if (iconSprite != null)
            {
                iconCount++;
            }

            // Slot width shrinks as the row grows but never exceeds 0.25, with a 0.02 gap between
            // positions. For 5 positions: 1.6 - 4 * 0.02 = 1.52, 1.52 / 5 = 0.304, capped to 0.25;
            // firstPos = -(5 * 0.25 + 4 * 0.02) / 2 + 0.125 = -0.54, so x runs -0.54, -0.27, 0,
            // 0.27, 0.54, centred on 0.
            float maxLogicalWidth = 1.6f - ((iconCount - 1) * 0.02f);
            float slotWidth = Math.Min(maxLogicalWidth / iconCount, 0.25f);
            float firstPos = ((slotWidth * iconCount + 0.02f * (iconCount - 1)) * -0.5f) + (slotWidth * 0.5f);
            float xPos = firstPos;
            // The scale is computed from the first slot only, then reused for every slot and block
            // so that all of them share one size.
            Vector3? logicalScale = null;
            slotHolder.SetLogicalPosition(0, SLOT_Y_POSITION);
            for (int i = 0; i < iconCount; i++)
            {
                bool icon = i == 0 && iconSprite != null;
                GameObject slot = CreateSlot(slotHolder.transform, icon);
                // The scale is reset to one before measuring, so the computed scale maps the
                // prefab's unscaled width to slotWidth.
                slot.transform.localScale = Vector3.one;
                float scale = slotWidth / slot.GetLogicalWidth();
                if (logicalScale == null)
                {
                    logicalScale = new Vector3(scale, scale, scale);
                }
                slot.transform.localScale = (Vector3)logicalScale;
                slot.SetLogicalPosition(xPos, 0);

                // The icon slot gets the icon background sprite and a child renderer drawn at
                // sorting order 4. Because it is not added to answerSlots or answer, index 0 of
                // those lists is the first real slot.
                if (icon)
                {
                    // Set icon
                    GameObject iconObject = new GameObject("icon");
                    slot.GetComponent<SpriteRenderer>().sprite = iconBackground;
                    SpriteRenderer iconRenderer = iconObject.AddComponent<SpriteRenderer>();
                    iconRenderer.sprite = iconSprite;
                    iconObject.transform.SetParent(slot.transform);
                    iconObject.transform.localScale = new Vector3(scale, scale, scale);
                    iconObject.transform.localPosition = new Vector3(0f, 0f, 0);
                    iconObject.layer = slot.layer;

                    iconRenderer.sortingOrder = 4;
                    iconHolder = slot;
                }
                else
                {
                    answerSlots.Add(slot);
                    answer.Add(null);
                }
                xPos += slotWidth + 0.02f;
            }

            // Move preview items
            for (int i = 0; i < slotCount; i++)
            {
                // Walks correctPartsOrder and answerSlots in parallel; each preview part is placed
                // into its own slot before the player can act.
                if (correctPartsOrder[i].itemType == ItemType.PREVIEW)
                {
                    WordFormingItem itemObject = FindBlock(correctPartsOrder[i]);
                    GameObject slot = answerSlots[i];
                    // The preview block takes the slot's position and the shared scale, and is
                    // then disabled together with its slot. With the slot background hidden, it
                    // looks like fixed text within the word.
                    PositionItem(itemObject.gameObject, slot.GetLogicalPositionX(), slot.GetLogicalPositionY(), (Vector3)logicalScale);
                    itemObject.transform.position = slot.transform.position;
                    // checkAnswer is false, so placing a preview neither triggers a check nor
                    // enters the Backspace stack.
                    MoveToAnswerSlot(itemObject, i, false, false);
                    itemObject.gameObject.SetClickable(false);
                    itemObject.GetComponent<WordFormingItem>().enabled = false;
                    var itemSlot = slot.GetComponent<Slot>();
                    itemSlot.enabled = false;
                    itemSlot.ShowBackground = false;
                }
            }

            // Centres the remaining choices in one row at logical y 0.1, using the same width and
            // gap. For 3 choices at width 0.25: -(0.75 + 0.04) / 2 + 0.125 = -0.27, giving -0.27,
            // 0 and 0.27.
            xPos = (slotWidth * choiceObjects.Count + 0.02f * (choiceObjects.Count - 1)) * -0.5f + (slotWidth * 0.5f);
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                BaseTrialObject choiceObject = choiceObjects[i];
                if (choiceObject.Item.itemType != ItemType.PREVIEW)
                {
                    PositionItem(choiceObject.gameObject, xPos, 0.1f, (Vector3)logicalScale);
                }
                xPos += slotWidth + 0.02f;
            }

            // Text sizes are normalized across every block created for this trial, and the list is
            // then emptied so the next trial starts fresh.
            ItemTextResizer.NormalizeTextSizeTMP(tmpList, true);
            tmpList.Clear();

            if (postView != null)
            {
                startTrialWait = 2.5;
                throw new NotImplementedException("postviewitems not implemented");
            }

            // Set last, so HandleKeyboard ignores input until the whole layout exists.
            AllowInteraction = true;
            return activeTrial.Items;
        }

        public bool AllowInteraction { get; private set; }

        public TrialItem Instruction { get; private set; }

        /// <summary>
        /// Linear search of the free blocks by Item.Equals. It returns null when the matching block
        /// is not among the choices, for example because it already sits in a slot.
        /// </summary>
        private WordFormingItem FindBlock(TrialItem item)
        {
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                if (choiceObjects[i].Item.Equals(item))
                {
                    return choiceObjects[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Pooled slots are reused when inactive, and new pooled copies are added to the pool. With
        /// ignorePool set, as for the icon slot, a fresh copy is made that never enters the pool.
        /// Either way, InitSlot activates the slot and clears its attached block.
        /// </summary>
        private GameObject CreateSlot(Transform parent, bool ignorePool)
        {
            GameObject slot = null;
            if (!ignorePool)
            {
                for (int i = 0; i < slotPool.Count; i++)
                {
                    if (!slotPool[i].activeSelf)
                    {
                        slot = slotPool[i];
                        break;
                    }
                }

                if (slot == null)
                {
                    slot = Instantiate(emptySlotPrefab);
                    slot.transform.parent = parent;
                    slotPool.Add(slot);
                }
            }
            else
            {
                slot = Instantiate(emptySlotPrefab);
                slot.transform.parent = parent;
            }

            InitSlot(slot);

            return slot;
        }

        /// <summary>
        /// Applies the shared scale and logical position, then records the resulting world position
        /// as the block's "oldx" and "oldy" internal data. WrongAnswerEvent later rewrites "oldx".
        /// </summary>
        private void PositionItem(GameObject blockItem, float x, float y, Vector3 slotScale)
        {
            blockItem.transform.localScale = slotScale;
            blockItem.SetLogicalPosition(x,y);
            blockItem.SetInternalData("oldx", (double)blockItem.transform.position.x);
            blockItem.SetInternalData("oldy", (double)blockItem.transform.position.y);
        }

        /// <summary>
        /// Puts a block into the free state that FreeSlot also produces: falling under gravity with
        /// no velocity, on the trial layer, not in a slot, and with its joint disabled and anchors
        /// zeroed.
        /// </summary>
        private void InitBlockItem(BaseTrialObject blockItem, TrialItem item)
        {
            WordFormingItem wordFormingItem = (WordFormingItem)blockItem;
            wordFormingItem.Game = this;
            wordFormingItem.enabled = true;

            // The stored text is what GetAnswer concatenates and what HandleCharacter compares
            // typed characters against.
            blockItem.gameObject.SetInternalData(OBJECT_TEXT, item.PlainText);
            blockItem.gameObject.layer = trialItemsLayer;
            blockItem.gameObject.SetInternalData("inslot", false);

            Rigidbody2D rigidbody = blockItem.GetComponent<Rigidbody2D>();
            rigidbody.gravityScale = 1;
            rigidbody.velocity = Vector2.zero;
            rigidbody.drag = 1;

            Collider2D collider2D = blockItem.GetComponent<Collider2D>();
            collider2D.enabled = true;

            AnchoredJoint2D joint = blockItem.GetComponent<AnchoredJoint2D>();
            joint.enabled = false;
            joint.connectedAnchor = Vector2.zero;
            joint.anchor = Vector2.zero;

            SpriteRenderer renderer = blockItem.GetComponent<SpriteRenderer>();
            renderer.sprite = (trialItemFactory as SpriteItemFactory).baseSprite;
            renderer.color = item.itemType == ItemType.PREVIEW ? previewBlockColor : Color.white;
        }

        protected const string OBJECT_TEXT = "text";
        private const string SLOT_HOLDER_NAME = "SlotHolder";

        /// <summary>
        /// Makes a slot usable again: active, showing its background and with no block attached.
        /// </summary>
        private void InitSlot(GameObject slot)
        {
            slot.SetActive(true);
            Slot slotComponent = slot.GetComponent<Slot>();
            slotComponent.AttachedBlock = null;
            slotComponent.ShowBackground = true;
        }

        /// <summary>
        /// Returns the index of the first empty slot counted from the left, or from the right when
        /// rightToLeft, and -1 when every slot is full. For example, [X, null, null] gives 1 left
        /// to right and 2 right to left.
        /// </summary>
        protected internal virtual int GetFreeAnswerSlot()
        {
            int freeAnswerSlot = -1;

            int j = 0;
            if (rightToLeft)
            {
                for (j = answer.Count - 1; j >= 0; j--)
                {
                    if (answer[j] == null)
                    {
                        freeAnswerSlot = j;
                        break;
                    }
                }
            }
            else
            {
                foreach (BaseTrialObject answerPart in answer)
                {
                    if (answerPart == null)
                    {
                        freeAnswerSlot = j; break;
                    }
                    j++;
                }
            }
            return freeAnswerSlot;
        }

        /// <summary>
        /// Reverses MoveToAnswerSlot for one block. Gravity is back on, the block returns to the
        /// trial layer and the choice list, leaves the Backspace stack and is detached from its
        /// slot, and its joint is switched off.
        /// </summary>
        public void FreeSlot(WordFormingItem block)
        {
            Rigidbody2D rigidbody = block.GetComponent<Rigidbody2D>();
            rigidbody.gravityScale = 1;
            rigidbody.velocity = Vector2.zero;

            block.gameObject.SetInternalData("inslot", false);
            block.gameObject.layer = trialItemsLayer;
            choiceObjects.Add(block);
            lastChosenObjects.Remove(block);
            for (int i = 0; i < answer.Count; i++)
            {
                if (answer[i] == block)
                {
                    answerSlots[i].GetComponent<Slot>().AttachedBlock = null;
                    answer[i] = null;
                    break;
                }
            }

            // Collisions between this block and every other answer and choice block are ignored,
            // so a released block passes through the others.
            IgnoreBlockCollisions(block, true, true);

            Joint2D joint = block.GetComponent<Joint2D>();
            joint.enabled = false;

            // A slot has just been emptied, so the answer can no longer be applied.
            if (!applyAnswerAutomatically)
            {
                applyButton.interactable = false;
            }
        }

        /// <summary>
        /// Sets collision ignoring between this block's collider and each other block, answers and
        /// choices separately; passing false restores collisions. Null entries and the block itself
        /// are skipped.
        /// </summary>
        internal void IgnoreBlockCollisions(WordFormingItem block, bool ignoreAnswers, bool ignoreChoices)
        {
            // Ignore collisions; set in answers
            for (int i = 0; i < answer.Count; i++)
            {
                WordFormingItem otherObject = answer[i];
                if (otherObject == null || block == otherObject)
                {
                    continue;
                }
                Physics2D.IgnoreCollision(block.coll2D, otherObject.coll2D, ignoreAnswers);
            }

            // Ignore collisions; set in choices
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                WordFormingItem otherObject = choiceObjects[i];
                if (otherObject == null || otherObject == block)
                {
                    continue;
                }

                Physics2D.IgnoreCollision(block.coll2D, otherObject.coll2D, ignoreChoices);
            }
        }

        /// <summary>
        /// Attaches a block to answer slot freeAnswerSlot. With checkAnswer set, it also records
        /// the block for Backspace and checks or enables applying once the last slot is filled. The
        /// block's joint is then anchored at the slot's world position.
        /// </summary>
        public void MoveToAnswerSlot(WordFormingItem block, int freeAnswerSlot, bool checkAnswer, bool logAnswer)
        {
            Rigidbody2D rigidBody = block.GetComponent<Rigidbody2D>();
            rigidBody.gravityScale = 0;
            rigidBody.velocity = Vector2.zero;
            rigidBody.WakeUp();
            block.gameObject.layer = slotItemsLayer;
            IgnoreBlockCollisions(block, true, true);

            // The slot's attached block and answer[freeAnswerSlot] are set together, keeping the
            // parallel lists consistent.
            answerSlots[freeAnswerSlot].GetComponent<Slot>().AttachedBlock = block;
            block.GetComponent<WordFormingItem>().SendToBack();
            answer[freeAnswerSlot] = block;
            block.gameObject.SetInternalData("inslot", true);
            choiceObjects.Remove(block);

            // Preview placement and the end-of-trial filling of correct parts pass false here, so
            // they neither record a choice nor trigger a check.
            if (checkAnswer)
            {
                HandleAnswerChanging();
                lastChosenObject = block;
                lastChosenObjects.Add(block);

                // This flag becomes true as soon as an empty slot is found, so the branch below
                // runs only when every slot holds a block; [X, null] sets it and skips the check.
                bool areAllPartsAttachedToSlots = false;

                // Check if have filled all slots
                for (int i = 0; i < answer.Count; i++)
                {
                    if (answer[i] == null)
                    {
                        areAllPartsAttachedToSlots = true;
                        break;
                    }
                }

                if (!areAllPartsAttachedToSlots)
                {
                    // In automatic mode, input is blocked before the check so no further blocks
                    // can be placed during feedback.
                    if (applyAnswerAutomatically)
                    {
                        AllowInteraction = false;
                        CheckAnswer(logAnswer);
                    }
                    else
                    {
                        applyButton.interactable = true;
                    }
                }
            }

            // The joint is anchored only after any check, at the slot's current world position;
            // ResolutionChanged later rescales this anchor.
            AnchoredJoint2D joint = block.GetComponent<AnchoredJoint2D>();
            joint.connectedAnchor = answerSlots[freeAnswerSlot].transform.position;
            joint.enabled = true;
        }

        /// <summary>
        /// Concatenates the stored texts of the filled slots and skips empty ones, reading
        /// backwards when rightToLeft; a, b, c in slots 0 to 2 give "cba" right to left.
        /// </summary>
        private string GetAnswer()
        {
            StringBuilder answer = new StringBuilder();
            if (rightToLeft)
            {
                for (int j = this.answer.Count - 1; j >= 0; j--)
                {
                    BaseTrialObject answerPart = this.answer[j];
                    if (answerPart == null)
                    {
                        continue;
                    }
                    answer.Append(answerPart.gameObject.GetInternalData(OBJECT_TEXT));
                }
            }
            else
            {
                foreach (BaseTrialObject answerPart in this.answer)
                {
                    if (answerPart == null)
                    {
                        continue;
                    }
                    answer.Append(answerPart.gameObject.GetInternalData(OBJECT_TEXT));
                }
            }
            return answer.ToString();
        }

        /// <summary>
        /// Correct means the assembled text equals the first target's plain text with hyphens
        /// removed, compared case-insensitively with invariant culture; a target "ab-cd" accepts
        /// "ABCD".
        /// </summary>
        private bool IsAnswerCorrect()
        {
            string targetAnswer = GetAnswer();
            if (targetAnswer.Equals(activeTrial.firstTarget.PlainText.Replace("-", string.Empty), StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scores the current answer, reports it to the adaptation with the elapsed time since
        /// trialStartTime, optionally logs the slot-by-slot word form, and then branches into
        /// correct or wrong handling.
        /// </summary>
        protected internal virtual void CheckAnswer(bool logAnswer)
        {
            if (activeTrial == null)
            {
                return;
            }

            // The result is fixed before any feedback changes the slots.
            bool isCorrect = IsAnswerCorrect();

            string answer = GetAnswer();

            List<string> playerAnswers = new List<string>();
            List<string> correctAnswers = new List<string>();

            playerAnswers.Add(answer.ToString());
            for (int i = 0; i < answerSlots.Count; i++)
            {
                correctAnswers.Add(answer);
            }

            adaptation.PlayerSelectedAnswer(GetAnswer(), isCorrect, 1, playerAnswers, correctAnswers, Time.realtimeSinceStartup - trialStartTime);
            UpdateTrialResult(isCorrect);

            // The logged form joins each slot's logging name with '|' and writes '-' for an empty
            // slot, e.g. "a|-|c".
            if (logAnswer)
            {
                StringBuilder wordForm = new StringBuilder();
                for (int i = 0; i < this.answer.Count; i++)
                {
                    if (wordForm.Length > 0)
                    {
                        wordForm.Append('|');
                    }
                    wordForm.Append(this.answer[i] == null ? "-": this.answer[i].GetComponent<ItemHolder>().item.loggingName);
                }
                (itemBehaviour as WordFormingItemBehaviour).WordFormed(wordForm.ToString(), isCorrect);
            }

            // On a correct answer, every placed part and its slot is frozen, the last chosen part
            // receives the correct-click feedback, the Backspace history is emptied and the trial
            // ends.
            if (isCorrect)
            {
                dontAllowBackSpace = false;
                lastKeyWasBackSpace = false;
                // Disable input
                for (int i = 0; i < this.answer.Count; i++)
                {
                    BaseTrialObject answerPart = this.answer[i];
                    // Blocks whose game object is inactive are skipped.
                    if (!answerPart.gameObject.activeSelf)
                    {
                        continue; // Already disabled
                    }
                    answerPart.GetComponent<WordFormingItem>().enabled = false;
                    answerPart.gameObject.SetClickable(false);
                    answerSlots[i].GetComponent<Slot>().enabled = false;
                    answerPart.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    if (answerPart == lastChosenObject)
                    {
                        CorrectClicked(answerPart.gameObject);
                    }
                }
                lastChosenObjects.Clear();
                lastChosenObject = null;
                // The correct sound is queued 0.5 seconds out, followed by the trial's
                // instructions so the word is heard again.
                if (correctInstruction != null)
                {
                    float delay = 0.5f;

                    trialSoundEngine.LoadAndQueueSound(correctInstruction, null, null, delay, 2);
                    trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(), a =>
                    {
                    });
                }
                applyButton.gameObject.SetActive(false);

                trialBehaviour.EndTrial();
            }
            else // Wrong answer
            {
                // Wrong-click feedback is shown on the whole slot row, not on a single block.
                WrongClicked(slotHolder);
                // These two feedback modes end the trial through the coroutine; any other mode
                // lets the player retry the same trial.
                if (trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect ||
                    trialBehaviour.feedback.wrong == TrialWrongFeedback.RemoveStimAndSound)
                {
                    StartCoroutine(HandleWrongFeedbackAndEndTrial());
                }
                else
                {
                    // SYLE CUSTOM >>
                    if (playWrongWordSound)
                    {
                        // Only the first sound in the sequence is delayed by 1 second, and each
                        // later one follows with no extra delay.
                        float previousDelay = 1f;
                        // Looks up a sound for the word the player actually wrote, using the
                        // level's sound folder.
                        RandomSound wrongAnswerSound = TrialItem.FindItemSound(answer, adaptation.levelSettings.trialSettings.soundFolder);
                        if (wrongAnswerSound != null)
                        {
                            if (wrongSoundInstructionPart1 != null)
                            {
                                trialSoundEngine.LoadAndQueueSound(wrongSoundInstructionPart1,
                                    null, null, previousDelay, 2);
                                previousDelay = 0;
                            }
                            // The "but you wrote" part plays first, then the player's word, whose
                            // callback sends the wrong parts home, then the "correct word was"
                            // part and finally the trial's instructions.
                            trialSoundEngine.LoadAndQueueSound(wrongAnswerSound, a => StartCoroutine(WrongAnswerEvent(0,true,0.5f)), null, previousDelay, 2);
                            previousDelay = 0;
                            if (wrongSoundInstructionPart2 != null)
                            {
                                trialSoundEngine.LoadAndQueueSound(wrongSoundInstructionPart2,
                                    null, null, previousDelay, 2);
                                previousDelay = 0;
                            }
                        }
                        else
                        {
                            // Without a sound for the written word, parts go home after 1 second,
                            // and the "not quite" sentence plays before the instructions.
                            StartCoroutine(WrongAnswerEvent(1,true,0.5f));
                            // If word is abnormally hard to learn (constant sounds in array), play a more fitting sentence.
                            if (wrongSoundCannotPlayWord != null) { 
                                trialSoundEngine.LoadAndQueueSound(wrongSoundCannotPlayWord, null, null, previousDelay, 2);
                                previousDelay = 0;
                            }
                        }
                        trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(), null, null, previousDelay,0);
                    }
                    else
                    {
                        StartCoroutine(WrongAnswerEvent(1,true,0.5f));
                    }

                    // SYLE CUSTOM <<
                    for (int i = 0; i < this.answer.Count; i++)
                    {
                        BaseTrialObject answerPart = this.answer[i];
                        if (answerPart == null)
                        {
                            continue;
                        }
                        // Every placed part and its slot is frozen here; WrongAnswerEvent
                        // re-enables only the parts it sends home.
                        answerPart.gameObject.SetClickable(false);
                        answerPart.GetComponent<WordFormingItem>().enabled = false;
                        answerSlots[i].GetComponent<Slot>().enabled = false;
                        answerPart.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    }
                }
            }
        }

        /// <summary>
        /// Freezes the slots and every active placed block, clears the answer, choice and Backspace
        /// lists, destroys the icon slot, and ends the trial as Canceled.
        /// </summary>
        protected override void CancelTrial()
        {
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;
            for (int i = 0; i < answerSlots.Count; i++)
            {
                answerSlots[i].GetComponent<Slot>().enabled = false;
            }

            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject answerPart = answer[i];
                if (answerPart != null && answerPart.gameObject.activeSelf)
                {
                    answerPart.GetComponent<WordFormingItem>().enabled = false;
                    answerPart.gameObject.SetClickable(false);
                    answerPart.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
            }
            answer.Clear();
            // The icon slot is not pooled, so it has to be destroyed.
            Destroy(iconHolder);
            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;

            trialResult = TrialResult.Canceled;
            trialBehaviour.EndTrial();
        }

        /// <summary>
        /// Ends a trial after a wrong answer. In EndShowCorrect mode it first sends wrong parts
        /// home with interaction left off, then fills each empty slot with its correct block at
        /// 0.1-second intervals. It can replay the instruction, then freezes and clears everything
        /// and ends the trial as Wrong.
        /// </summary>
        private IEnumerator HandleWrongFeedbackAndEndTrial(float delay = 1f)
        {
            trialBehaviour.SetTrialItemsClickable(false);
            TrialWrongFeedback feedback = trialBehaviour.feedback.wrong;
            
            // Only EndShowCorrect reveals the correct word; RemoveStimAndSound goes straight to
            // the optional replay.
            if (feedback == TrialWrongFeedback.EndShowCorrect)
            {
                yield return StartCoroutine(WrongAnswerEvent(1f, false, delay));
                for (int i = 0; i < answerSlots.Count; i++)
                {
                    GameObject slot = answerSlots[i];

                    WordFormingItem itemObject = answer[i];
                    if (itemObject == null)
                    {
                        // Find correct item
                        itemObject = FindBlock(correctPartsOrder[i]);
                        // The correct block is found among the free choices and placed without a
                        // check, so the player's result stays unchanged.
                        MoveToAnswerSlot(itemObject, i, false, false);
                        yield return new WaitForSeconds(0.1f);
                    }
                    itemObject.GetComponent<WordFormingItem>().enabled = false;
                    slot.GetComponent<Slot>().enabled = false;
                }
            }
            // Replays the instruction only if the feedback settings ask for it and the trial has
            // one to play.
            if (trialBehaviour.feedback.repeatSoundAfterWrong && activeTrial.GetInstructionCount() > 0)
            {
                // The callback clears the flag, and the loop yields one frame at a time until
                // then, so the trial ends only after the sound.
                bool isPlaying = true;
                PlayTrialInstruction(0.5f, sound =>
                    {
                        isPlaying = false;
                    });
                while (isPlaying)
                {
                    yield return null;
                }
            }
            // Same freeze and clean-up as in CancelTrial, but the result recorded is Wrong.
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;
            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject ao = answer[i];

                if (ao.gameObject.activeSelf)
                {
                    ao.GetComponent<WordFormingItem>().enabled = false;
                    ao.gameObject.SetClickable(false);
                    answerSlots[i].GetComponent<Slot>().enabled = false;
                    ao.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
            }
            Destroy(iconHolder);
            answer.Clear();
            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;

            trialResult = TrialResult.Wrong;
            trialBehaviour.EndTrial();
        }

        /// <summary>
        /// Lets the wisp helper, when one exists, retarget after the answer changes.
        /// </summary>
        private void HandleAnswerChanging()
        {
            if (WispInstance != null)
            {
                WispInstance.UpdateWispTarget();
            }
        }

        /// <summary>
        /// After waitTime seconds, sends each placed part that is not locked in the right slot back
        /// home, then restores interaction after a delay. If activeTrial has become null by then,
        /// it stops without changing anything.
        /// </summary>
        private IEnumerator WrongAnswerEvent(float waitTime, bool allowInteraction = true, float delayBeforeInteractive = 0.5f)
        {
            yield return new WaitForSeconds(waitTime);

            if (activeTrial == null)
            {
                yield break;
            }
            int answerPos = 0;
            int answerSlot = 0;

            // When no free choices remain, each returning part's "oldx" is set to its own slot's
            // x, so its home x lines up with that slot.
            bool movePartsToUnderAnswer = choiceObjects.Count == 0;
            for (int i = 0; i < answer.Count; i++)
            {
                WordFormingItem answerObject = answer[i];
                if (answerObject == null)
                {
                    continue;
                }

                if (movePartsToUnderAnswer)
                {
                    answerObject.gameObject.SetInternalData("oldx", (double)answerSlots[answerSlot].transform.position.x);
                }

                bool correct = false;
                string itemObjectText = (string)answerObject.gameObject.GetInternalData(OBJECT_TEXT);
                // A part counts as correct when its text matches the expected part for that
                // position, case-insensitively.
                if (correctPartsOrder != null && correctPartsOrder[answerSlot].PlainText.Equals(itemObjectText, StringComparison.InvariantCultureIgnoreCase))
                {
                    correct = true;
                }
                answerPos += itemObjectText.Length;
                answerSlot++;
                // Correct parts stay only when lockCorrectWordParts is on; otherwise they go home
                // too.
                bool movePartToSlot = correct && lockCorrectWordParts;

                // When the answer is full, correct parts leave the Backspace history, so Backspace
                // cannot take back a part that is already right.
                if (correct && !answer.Contains(null))
                {
                    lastChosenObjects.Remove(answerObject);
                    if (lastChosenObject == answerObject)
                    {
                        lastChosenObject = null;
                    }
                }
                // The returning part is re-enabled and clickable, and its slot is disabled;
                // RevertToHomeSlot runs on the part itself over 0.5 seconds.
                if (answerObject != null && !movePartToSlot)
                {
                    WordFormingItem wfo = answerObject.GetComponent<WordFormingItem>();
                    wfo.enabled = true;
                    wfo.StartCoroutine(wfo.RevertToHomeSlot(0.5f));
                    answerSlots[answerSlot - 1].GetComponent<Slot>().enabled = false;
                    answerObject.gameObject.SetClickable(true);
                }
            }
            // Interaction returns after delayBeforeInteractive plus 0.5 seconds, which is 1 second
            // with the default. The wisp is updated only after that.
            yield return StartCoroutine(AllowInteractionAfterDelay(allowInteraction, delayBeforeInteractive + 0.5f));
            HandleAnswerChanging();
        }

        /// <summary>
        /// A delay of zero or less sets AllowInteraction in the same frame.
        /// </summary>
        private IEnumerator AllowInteractionAfterDelay(bool allow, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            AllowInteraction = allow;
        }

        /// <summary>
        /// Keyboard input is read only while the game is not paused, and it is handled before the
        /// base update runs.
        /// </summary>
        protected override void Update()
        {
            if (!Game.Paused)
            {
                HandleKeyboard();
            }

            base.Update();

            if (Game.Paused)
            {
                return;
            }
        }

        /// <summary>
        /// Turns one frame of keyboard input into game actions. Enter and Backspace take precedence
        /// over typed characters in the same frame, and nothing happens while AllowInteraction is
        /// false.
        /// </summary>
        protected internal virtual void HandleKeyboard()
        {
            if (!AllowInteraction)
            {
                return;
            }

            IList<char> inputString = GInput.inputString.ToCharArray();
            // While Right Alt is held, the frame's input is ignored so that special characters
            // composed with it are not matched.
            if (GInput.GetKey(KeyCode.RightAlt))
            {
                return; // Using special characters
            }

            // Enter only updates the key flags here; answers are applied automatically or through
            // the apply button.
            if (GInput.GetKeyDown(KeyCode.Return) || GInput.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (!lastKeyWasEnter)
                {
                    lastKeyWasEnter = true;
                }
                lastKeyWasBackSpace = false;
            }
            else if (GInput.GetKeyDown(KeyCode.Backspace))
            {
                Debug.Log("backspace");
                HandleBackSpace();
                lastKeyWasEnter = false;
            }
            else if (inputString != null && inputString.Count > 0)
            {
                // Each typed character is handled in order, so two characters typed in one frame
                // can place two blocks.
                for (int i = 0; i < inputString.Count; i++)
                {
                    char c = inputString[i];
                    HandleCharacter(c);
                }
                lastKeyWasBackSpace = false;
                lastKeyWasEnter = false;
            }
            else
            {
                lastKeyWasBackSpace = false;
                lastKeyWasEnter = false;
            }
        }

        /// <summary>
        /// Takes back a placed block. If the last chosen block is still in a slot, it returns home
        /// at once; otherwise the most recent block on the Backspace stack is popped and sent home
        /// if it is still in the answer.
        /// </summary>
        protected internal virtual void HandleBackSpace()
        {
            // "inslot" is stored as a boxed bool, so it is compared with Equals(true).
            if (lastChosenObject != null && lastChosenObject.gameObject.GetInternalData("inslot").Equals(true))
            {
                WordFormingItem wfo = lastChosenObject.GetComponent<WordFormingItem>();
                wfo.StartCoroutine(wfo.RevertToHomeSlot(0));
                dontAllowBackSpace = false;
            }
            else if (!dontAllowBackSpace && lastChosenObjects.Count > 0)
            {
                // Pop from the end: the stack holds choices in placement order.
                WordFormingItem blockItem = (WordFormingItem)lastChosenObjects[lastChosenObjects.Count - 1];
                lastChosenObjects.RemoveAt(lastChosenObjects.Count - 1);
                if (answer.IndexOf(blockItem) > -1)
                {
                    WordFormingItem wfo = answer[answer.IndexOf(blockItem)].GetComponent<WordFormingItem>();
                    wfo.StartCoroutine(wfo.RevertToHomeSlot(0));
                }
            }
        }

        /// <summary>
        /// Places the first free block whose whole text equals the typed character, ignoring case.
        /// Multi-character blocks such as syllables never match, and nothing happens when no block
        /// matches or no slot is free.
        /// </summary>
        protected internal virtual void HandleCharacter(char c)
        {
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                WordFormingItem blockItem = choiceObjects[i];
                if (((string)blockItem.gameObject.GetInternalData(OBJECT_TEXT)).Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Placement follows GetFreeAnswerSlot, so typing always fills the next slot in
                    // writing direction, with checking and logging on.
                    int freeAnswerSlot = GetFreeAnswerSlot();
                    if (freeAnswerSlot > -1)
                    {
                        MoveToAnswerSlot(blockItem, freeAnswerSlot, true, true);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Disables the button and input before checking, so a second press or typed character
        /// cannot change or resubmit the answer during feedback. The answer is always logged.
        /// </summary>
        public void ApplyButtonPressed()
        {
            applyButton.interactable = false;
            AllowInteraction = false;
            CheckAnswer(true);
        }

        private void OnEnable()
        {
            // We need this listener for scaling logical width ASAP, as other components listen to this event
            ResolutionChange.Instance.AttachListener(resolutionChangeDelegate, true);
        }

        /// <summary>
        /// Detaches the same delegate instance that OnEnable attached.
        /// </summary>
        private void OnDisable()
        {
            ResolutionChange.DetachListener(resolutionChangeDelegate);
        }

        /// <summary>
        /// Rescales slots, blocks and slot anchors by the change in camera aspect since the last
        /// call. It returns early when there are no answer slots yet.
        /// </summary>
        private void ResolutionChanged()
        {
            float aspectRatio = Camera.main.aspect;
            if (answerSlots == null || answerSlots.Count < 1)
            {
                return;
            }
            // All slots take the first slot's scale times newAspect / oldAspect; for example, 0.4
            // with aspect going from 1.5 to 2.0 becomes 0.533.
            Vector3 slotScale = answerSlots[0].transform.localScale * aspectRatio / this.previousAspectRatio;
            for (int i = 0; i < answerSlots.Count; i++)
            {
                GameObject slot = answerSlots[i];
                slot.transform.localScale = slotScale;
            }

            // Rescale trial objects AFTER rescaling the answer slots
            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
            {
                // Every active trial object gets the same scale as the slots, so blocks keep
                // fitting them.
                Transform trialObject = trialItemFactory.activeTrialObjects[i].transform;
                trialObject.localScale = slotScale;
            }

            // Move jointed answers
            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject answerPart = answer[i];
                // Answerpart could be have been de-jointed
                if (answerPart == null)
                {
                    continue;
                }
                // Only blocks flagged as in a slot are re-anchored; free blocks keep their physics
                // position.
                if (answerPart.gameObject.GetInternalData("inslot") == null ||
                    answerPart.gameObject.GetInternalData("inslot").Equals(false))
                {
                    continue;
                }
                // An enabled joint has its anchor x scaled by the same ratio, e.g. 0.6 becomes 0.8
                // for 1.5 to 2.0, so the anchor follows its moved slot.
                SpringJoint2D joint = answerPart.GetComponent<SpringJoint2D>();
                if (joint.enabled)
                {
                    Vector2 anchor = joint.connectedAnchor;
                    anchor.x = anchor.x * aspectRatio / previousAspectRatio;
                    joint.connectedAnchor = anchor;
                }

                Rigidbody2D ballRigidbody = answerPart.GetComponent<Rigidbody2D>();
                ballRigidbody.velocity = Vector2.zero;
                // The block is snapped straight to the anchor with zero velocity, so it does not
                // swing into place.
                ballRigidbody.position = joint.connectedAnchor;
            }
            // Updated last, so the next change is measured from this aspect.
            this.previousAspectRatio = aspectRatio;
        }

        [HeaderAttribute("Walls")]
        public Transform leftWall;
        public Transform rightWall;

        /// <summary>
        /// We consider trial to be "instant failed" before any mistake has been made
        /// </summary>
        protected override void RecordItemMistake()
        {
            // The first try of a practice trial never counts as a mistake.
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
            {
                return;
            }
            // If trialResultBefore is already Wrong, no further mistake is counted.
            if (trialResultBefore == TrialResult.Wrong)
            {
                return;
            }
            string item = activeTrial.firstTarget.loggingName;
            int mistakeCount;
            // TryGetValue leaves mistakeCount at 0 for an item not yet recorded, so the first
            // mistake stores 1 under the target's logging name.
            itemMistakes.TryGetValue(item, out mistakeCount);
            mistakeCount++;
            this.itemMistakes[item] = mistakeCount;
        }

        /// <summary>
        /// Walks the slots in order and returns the first block that needs attention. A filled slot
        /// holding the wrong part returns that part; the first empty slot returns its expected
        /// block from the free choices. The result is null when every slot matches
        /// correctPartsOrder.
        /// </summary>
        internal BaseTrialObject GetTargetAnswerObject(bool target)
        {
            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject answerObject = answer[i];
                if (answerObject == null)
                {
                    // An empty slot is answered with the correct block still waiting among the
                    // choices.
                    answerObject = FindBlock(correctPartsOrder[i]);
                    // Attempt to find separator object for the last object in the trial
                    if (answerObject == null)
                    {
                        // If that block is not free, the first later slot holding a wrong part is
                        // returned, or null when there is none.
                        for (int j = i + 1; j < answer.Count; j++)
                        {
                            if (answer[j] != null && !correctPartsOrder[j].Equals(answer[j].Item))
                            {
                                answerObject = answer[j];
                                break;
                            }
                        }
                    }
                    return answerObject;
                }
                if (!correctPartsOrder[i].Equals(answerObject.Item))
                {
                    return answerObject;
                }
            }
            return null;
        }
    }
}
