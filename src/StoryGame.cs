using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Text;
using QuateVia.ui;
using QuateVia.sound;
using QuateVia.adaptation;
using QuateVia;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.game.Logging;
using QuateVia.player;
using TMPro;


/// <summary>
/// Halutun alkuisen tekstin pohjalta:
/// Tuossa editoitu, voidaan luoda tarinallisuutta ja testata taidot kerralla läpi. Eli kaikkia lauseita ei pakolisesti tarvitse
/// lukea, jos taidot pystytään testaamaan vain esim. viidellä, joten näin ei "huijata" koko syötesekvenssiä.
/// </summary>

public class StoryGame : QuateVia.ingame.BaseTrialGame
{
    /// <summary>
    /// Defines public parameters of the game
    /// </summary>
    public enum ModuleParams
    {
        [Template(typeof(int))]
        fontSize,
        [Template(typeof(bool))]
        coloredHyphenation,
        [Template(typeof(bool))]
        alwaysShowSkipButton
    }

    public class StoryItemHolder
    {
        public TrialItem item;
        public TextMeshProUGUI text;

        public StoryItemHolder(TrialItem item, TextMeshProUGUI tmp)
        {
            this.item = item;
            this.text = tmp;
        }
    }

    /// <summary>
    /// Word object that can be clicked for the story to start from the word
    /// uGUI requires Selectable element to implement IPointerDownHandler
    /// </summary>
    public class StoryItemObject : Selectable, IPointerDownHandler
    {
        private StoryGame storygame;

        private StoryItemHolder sih;

        public void Setup(StoryItemHolder storyitemholder, StoryGame game)
        {
            storygame = game;
            this.sih = storyitemholder;
        }

        private StoryItemHolder GetStoryItemHolder()
        {
            return sih;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsInteractable())
            {
                return;
            }

            if (!storygame.trialSoundEngine.HasQueuedSounds())
            {
                StartCoroutine(storygame.HighlightAndPlayText(true, sih.text, sih.item));
            }
        }
    }

    [Header("StoryGame")]
    public GameObject textPrefab;
    public RectTransform itemTextPanel, highlightPanel;
    public Image image;
    public GameObject skipButton;
    public GameObject StoryReplayButton;

    [SerializeField]
    private Color[] wordColors;

    /// <summary>
    /// Collection of story elements, which are either frames or text
    /// </summary>
    private List<StoryItemHolder> textItems;

    /// <summary>
    /// Current color pattern index
    /// </summary>
    private int colorIndex;

    /// <summary>
    /// Spacing between words
    /// </summary>
    private float wordSpacing;

    /// <summary>
    /// When the story sequence ends, you can also skip levels in the game
    /// </summary>
    private bool canSkip;

    private int clickCount;

    public StoryGame()
    {
    }

    public override GameLevel GetLevelForTesting()
    {
        GameID game = LaunchConfig.Instance.gameID;
        GameLevel level;
        switch (game)
        {
            case GameID.Story: // Story 
                {
                    level = new GameLevel("StoryGame");
                    level.settings.trialSettings.soundFolder = "tarinat/Tarina13";
                    level.settings.theme = "aarresaari";
                    level.settings.background = "Backgrounds/HauntedHouse.jpg";
                    level.contentRawData.Add("group:");
                    level.contentRawData.Add("Sa-lis-sa");
                    level.contentRawData.Add("on");
                    level.contentRawData.Add("hil-jais-ta. tositositositositosipitkäsana. Diibadaaba. JEEJEE! Tää varmaan pitäis pienentyä.");
                    level.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause1/frame.png\"");
                    level.contentRawData.Add("group:");
                    level.contentRawData.Add("Yht-äk-kiä");
                    level.contentRawData.Add("kuu-luu");
                    level.contentRawData.Add("ko-li-naa.");
                    level.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause2/frame.png\"");
                    return level;
                }
            case GameID.Demo:
                return GameLevels.Instance.GetLevel("Stream 1:Level 1Demo");
            case GameID.StorysimplifiedNolocution:
                {
                    level = new GameLevel("StoryGame");
                    level.settings.trialSettings.soundFolder = "susi-aasi-tarinat/Tarina13";
                    level.settings.theme = "aarresaari";
                    level.settings.background = "Backgrounds/HauntedHouse.jpg";
                    level.contentRawData.Add("group:");
                    level.contentRawData.Add("Sa-lis-sa");
                    level.contentRawData.Add("on");
                    level.contentRawData.Add("hil-jais-ta...");
                    level.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause1/frame.png\"");
                    level.contentRawData.Add("group:");
                    level.contentRawData.Add("Yht-äk-kiä");
                    level.contentRawData.Add("kuu-luu");
                    level.contentRawData.Add("ko-li-naa.");
                    level.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause2/frame.png\"");
                    return level;
                }
        }
        // The story game needs fixed content; any other game ID has no test level here.
        throw new NotImplementedException("StoryGame can't be tested with random items!");
    }
    protected override void Start()
    {
        base.Start();
        /// Story replay button's positioning etc.
        if (StoryReplayButton == null)
        {
            StoryReplayButton = GameObject.Find("ReplayButton");
            if (StoryReplayButton == null)
            {
                StoryReplayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
                StoryReplayButton.name = "ReplayButton";
            }
        }
        // The listener is added on every Start, so it uses the button that was found or created
        // just above.
        StoryReplayButton.GetComponent<Button>().onClick.AddListener(() => ReplayStimuli());
        UseTemplateBackground();
        // The spacing set in the editor is saved once here, because GenerateTrial may later
        // overwrite the panel's spacing with a scaled value.
        wordSpacing = itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing;
        textItems = new List<StoryItemHolder>();
        PlayLevelInstructionsAndStartTrial();
    }

    /// <summary>
    /// Typically the TrialItems are generated with an IGenerator -class, but here views are generated from the given content (template)
    /// </summary>
    /// <returns>List of TrialItems</returns>
    override internal protected List<TrialItem> GenerateTrial()
    {
        /// Story replay button is hidden at the beginning
        StoryReplayButton.SetActive(false);
        textItems.Clear();
        itemTextPanel.gameObject.SetActive(true);
        float allWordsWidth = 0f;
        List<TrialItem> items = activeTrial.Items;

        /// Reading different content seperated by newlines (i.e. commands)
        for (int j = 0; j < items.Count; j++)
        {
            TrialItem item = items[j];
            if (item.itemType == ItemType.MODEL || item.itemType == ItemType.POSTVIEW)
            {
                // Frame items get no text object; their null text is skipped in every later loop
                // over textItems.
                textItems.Add(new StoryItemHolder(item, null));
                continue;
            }
            /// Text prefab is spawned for showing the words
            GameObject go = Instantiate<GameObject>(textPrefab);
            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            string text = item.RichText;
            /// Color hyphenation if enabled
            if (GetModuleParam<bool>(ModuleParams.coloredHyphenation, true) && (PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())) // Note the use of SyllableMarksOn() rather than HyphensOn()
            {
                text = ColorHyphenate(text);
            }
            else
            {
                // Without coloring, the hyphens are removed and the whole word is forced to black.
                text = "<#000000>" + text.Replace("-", string.Empty);
            }
            /// Letter case
            if (PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.UpperCase)
            {
                // Upper-casing runs after the tags are built; TextMeshPro treats hex color tags
                // without regard to case.
                text = text.ToUpperInvariant();
            }

            /// Text object configurations
            tmp.text = text;
            go.transform.SetParent(itemTextPanel, false);
            Vector2 preferredValues = tmp.GetPreferredValues();
            float preferredWidth = preferredValues.x;
            LayoutElement layout = go.GetComponent<LayoutElement>();
            layout.preferredHeight = preferredValues.y;
            layout.preferredWidth = preferredValues.x;
            allWordsWidth += preferredWidth;
            // Spacing is counted between entries, so none is added after the last item. MODEL and
            // POSTVIEW items also count in j, so a trailing frame still lets one spacing through
            // for the last word.
            if (j < items.Count - 1)
            {
                allWordsWidth += wordSpacing;
            }

            /// Gather and save info about the spawned words and the objects
            StoryItemHolder storyItemHolder = new StoryItemHolder(item, tmp);
            textItems.Add(storyItemHolder);
            // The click handler is added after the holder exists, so a tapped word always points
            // to its own text and item.
            go.AddComponent<StoryItemObject>().Setup(storyItemHolder, this);
        }

        GameObject guiHolder = GUIHandler.FindUGUIHolder();
        Canvas canvas = guiHolder.GetComponentInChildrenRecursive<Canvas>();
        /// Scales the font size so that it fits and calculate new spacing for words
        float scale = canvas.GetComponent<RectTransform>().sizeDelta.x * 0.95f / allWordsWidth;
        // Text is only ever shrunk, never enlarged; a scale of 1 or more restores the spacing
        // saved in Start, because the panel's spacing may still hold a value scaled down by an
        // earlier trial.
        if (scale < 1f)
        {
            itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing * scale;
            for (int k = 0; k < textItems.Count; k++)
            {
                if (textItems[k].text != null)
                {
                    textItems[k].text.GetComponent<LayoutElement>().preferredWidth *= scale;
                    textItems[k].text.GetComponent<LayoutElement>().preferredHeight *= scale;
                    TextMeshProUGUI tmp = textItems[k].text;
                    tmp.fontSize *= scale;
                }
            }
        }
        else
        {
            itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing;
        }

        // The read-through is started here, so it begins as soon as the trial is generated.
        StartCoroutine(PlaySoundsRoutine());
        if (GetModuleParam<bool>(ModuleParams.alwaysShowSkipButton, false) && skipButton != null)
        {
            skipButton.SetActive(true);
        }
        return items;
    }

    /// <summary>
    /// playSoundsRoutine manages the replay functionality. if we are not already playing sounds, start a new routine
    /// </summary>
    override protected internal void ReplayStimuli()
    {
        // A replay is refused while any sound is queued, which keeps two read-throughs from
        // running at once.
        if (!trialSoundEngine.HasQueuedSounds())
        {
            StartCoroutine(PlaySoundsRoutine());
        }
    }

    /// <summary>
    /// The IEnumerator code block behind the highlighting and reading of a word. Get highlighted word graphics if possible (yellow highlighter can be used as an overlay)
    /// pause a bit and then read a word.
    /// </summary>
    /// <param name="refuseIfSentenceStillPlaying">If false, proceeds even if some sentence is still playing. If true, returns if some sentence is still playing.</param>
    /// <param name="text">Text object</param>
    /// <param name="item">Trial item</param>
    /// <returns>IEnumerator coroutine</returns>
    private IEnumerator HighlightAndPlayText(bool refuseIfSentenceStillPlaying, TextMeshProUGUI text, TrialItem item)
    {
        // Taps are ignored until the full read-through ends and sets canSkip; the automatic
        // read-through passes false and is never refused.
        if (refuseIfSentenceStillPlaying && !canSkip)
        {
            yield break;
        }

        /// Early stop all sounds (coming from the StoryItemObject's IPointerDownHandler implementation) in case they are starting to play simultaneously
        trialSoundEngine.StopAllSounds(true);

        // Snapshot of this call's number, compared after the waits to detect whether a later call
        // has taken over the highlight.
        clickCount++;
        int tempClickCount = clickCount;

        /// All text is restored to uncolored state
        foreach (StoryItemHolder storyItemHolder in textItems)
        {
            if (storyItemHolder.text != null) 
            {
                storyItemHolder.text.overrideColorTags = false;
            }
        }
        /// Some words are highlighted since they exist (e.g. there are pauses in the sentence aka frames and pauses)
        if (text != null)
        {
            highlightPanel.gameObject.SetActive(true);
            RectTransform trans = (RectTransform)text.transform;
            highlightPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LayoutUtility.GetPreferredWidth(trans));
            highlightPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LayoutUtility.GetPreferredHeight(trans));
            highlightPanel.transform.position = trans.position;
            // While overrideColorTags is set, the per-syllable color tags are ignored and the
            // whole word is drawn in the plain white color on top of the highlight panel.
            text.overrideColorTags = true;
            text.color = Color.white;
        }
        else
        {
            highlightPanel.gameObject.SetActive(false);
        }

        // Frame items show their picture and return at once with no wait and no sound; the picture
        // stays shown until SkipTrial clears it.
        if (item.Image != null)
        {
            string imagePath = item.Image;
            /// Let's refer to the assets without an extension
            if (imagePath.EndsWith(".png") || imagePath.EndsWith(".jpg"))
            {
                // Strips the four-character extension, for example "a/frame.png" becomes
                // "a/frame", because sprites are looked up by their resource path without an
                // extension.
                imagePath = imagePath.Substring(0, imagePath.Length - 4);
            }

            image.sprite = ResourceList.Instance.GetSprite(imagePath);
            image.enabled = true;
        }
        else
        {
            /// Some reading delay and stim audio
            if (item.FirstItemSound != null)
            {
                PlayingSound ps = trialSoundEngine.LoadAndPlay(item.FirstItemSound);
                if (ps != null && ps.length > 0)
                {
                    yield return new WaitForSeconds(GetWait(ps.length));
                    // After the estimated wait, this keeps waiting until the audio has really
                    // finished, but not when the test robot runs, so that automated runs do not
                    // stall.
                    while (trialSoundEngine.IsPlaying() && !QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
            /// Longer pause for sentences with different formatting
            if (item.RichText.EndsWith("."))
            {
                yield return new WaitForSeconds(GetWait(1.3f));
            }
            else /// Shorter pause for words which have similar lengths typically
            {
                // Pause grows with length: a 10-character word waits 0.6 + 0.6 = 1.2 s, and a
                // tenth of that under the test robot.
                yield return new WaitForSeconds(GetWait(0.6f + (0.06f * item.RichText.Length)));
            }
            // Only the newest call may clear the highlight. A tap during the waits increments
            // clickCount, and this older coroutine then leaves the newer highlight alone.
            if (clickCount == tempClickCount)
            {
                if (text != null)
                {
                    text.overrideColorTags = false;
                }
                highlightPanel.gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Reads all story items in order and then enables skipping and replaying
    /// </summary>
    /// <returns>IEnumerator coroutine</returns>
    private IEnumerator PlaySoundsRoutine()
    {
        StoryReplayButton.SetActive(false);
        if (QuateVia.game.GameSettings.logging.fullLogs)
        {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
        }

        yield return null;
        for (int i = 0; i < textItems.Count; i++)
        {
            StoryItemHolder holder = textItems[i];
            // Items are played strictly one after another; each coroutine finishes before the next
            // begins.
            yield return StartCoroutine(HighlightAndPlayText(false, holder.text, holder.item));
        }

        if (QuateVia.game.GameSettings.logging.fullLogs)
        {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
        }
        highlightPanel.gameObject.SetActive(false);
        // The skip and replay buttons are only enabled after every item has been read through
        // once.
        skipButton.SetActive(true);
        canSkip = true;
        StoryReplayButton.SetActive(true);
    }

    /// <summary>
    /// Get modified wait times so that the testrobot doesn't have to wait too long for the completion of each analysis loop
    /// </summary>
    /// <param name="time">Original time</param>
    /// <returns>Original or shortened time</returns>
    float GetWait(float time)
    {
        if (Ekapeli.EkapeliInstance.testRobotActive)
        {
            return time * 0.1f;
        }
        return time;
    }

    /// <summary>
    /// Skip button's callback
    /// </summary>
    internal override void SkipTrial()
    {
        Debug.Log("Skiptrial");
        // Stops the read-through and any tapped-word coroutine before the text objects they refer
        // to are destroyed.
        StopAllCoroutines();

        /// Stop all sounds (coming from the StoryItemObject's HighlightAndPlayText(). method) which have just started to play
        trialSoundEngine.StopAllSounds(true);

        canSkip = false;
        image.sprite = null;
        image.enabled = false;
        /// Go reverse over the text objects (highlight not included) and destroy them
        for (int i = itemTextPanel.childCount - 1; i >= 0; i--)
        {
            // The highlight panel is kept if it sits under the text panel, since it is reused by
            // the next trial.
            if (itemTextPanel.GetChild(i) == highlightPanel)
                continue;
            Destroy(itemTextPanel.GetChild(i).gameObject);
        }
        itemTextPanel.gameObject.SetActive(false);
        trialBehaviour.EndTrial();
        skipButton.SetActive(false);
    }

    /// <summary>
    /// Any level should end somehow
    /// </summary>
    /// <param name="waitTime">End timer</param>
    override protected internal void EndLevel(float waitTime = 0.5f)
    {
        StopAllCoroutines();

        trialSoundEngine.StopAllSounds();
        // Both the trial engine and the global sound engine are silenced so nothing plays on after
        // the level ends.
        SoundEngine.Instance.StopAllSounds();

        base.EndLevel(waitTime);
    }

    /// <summary>
    /// Hyphenation: 
    ///             Long words are often displayed with a hyphen
    ///             in between syllables
    /// Color Hyphenation:
    ///             Syllables are colored and separated with a dot
    /// </summary>
    /// <param name="text">input string</param>
    /// <returns>text with enabled color hyphenation</returns>
    private string ColorHyphenate(string text)
    {
        StringBuilder rebuilder = new StringBuilder();
        string[] syllables = text.Split(new char[]
        {
            '-'
        });
        for (int i = 0; i < syllables.Length; i++)
        {
            /// Special character color tags
            rebuilder.Append("<#" + UnityEngine.ColorUtility.ToHtmlStringRGB(wordColors[this.colorIndex % wordColors.Length]));
            rebuilder.Append('>');
            rebuilder.Append(syllables[i]);
            if (i < syllables.Length - 1)
            {
                // The hyphen is replaced by a black middle dot, and the next syllable reopens its
                // color tag.
                rebuilder.Append("<#000000>·");
            }
        }
        // The color index keeps counting across trials, so the colors do not restart with each
        // sentence.
        colorIndex++;
        return rebuilder.ToString();
    }


    // file deepcode ignore UnusedParameter: Unused test arg
    internal override void SetTestRobotActive(bool testRobotActive)
    {
        HandleAudioSpeed();
    }

    override protected void Update()
    {
        base.Update();

        // In test-robot runs, the trial is skipped automatically once the read-through has
        // finished.
        if (canSkip && QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
        {
            SkipTrial();
        }
    }
}
