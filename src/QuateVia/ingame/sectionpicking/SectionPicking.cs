/*
 * Runs a word-picking trial in which the player clicks words in a sentence and then checks the
 * selection. GenerateTrial takes the first item's text and splits it on spaces. It records which
 * positions contain '*' as correct, then shows the text with the markers stripped. OnClick toggles
 * the nearest word: it recolours the word's vertices and places or recycles a pooled cross image
 * sized to the word. ApplySentence compares the selection with the correct positions, emits
 * particles, reports the result and ends the trial only when the answer is right;
 * HideTrialItemsAfterDelay then shows the sentence without the marked words and waits for
 * ContinueFinishingTrial. The robot click and wisp helpers choose their next target from the same
 * selection and answer state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sectionpicking {
    public class SectionPicking : BaseTrialGame, ITextClickingModule {
        [Header("SectionPicking")]

        public TextMeshProUGUI trialText;

        /// <summary>
        /// Word indices currently selected, in click order; the toggle in OnClick keeps them free
        /// of duplicates, and ApplySentence joins the words in this order.
        /// </summary>
        private List<int> selectedIndices;
        /// <summary>
        /// Maps each selected word index to its pooled cross marker. After a wrong answer the
        /// markers are recycled and the map is cleared. After a right answer they stay, so
        /// HideTrialItemsAfterDelay can puff smoke over them.
        /// </summary>
        private Dictionary<int, GameObject> crossImages;
        /// <summary>
        /// Positions of '*'-marked words in the space-split model text, filled by GenerateTrial.
        /// </summary>
        private List<int> correctIndices;
        /// <summary>
        /// Captured from the text colour in Awake and written back to deselected words.
        /// </summary>
        private Color defaultColor;

        public Image wordCrossPrefab;
        public Canvas levelCanvas;
        public Button applyButton;

        public Color highlightColor = Color.blue;
        public Color selectedColor = Color.gray;

        public ParticleSystem highlightParticles;
        [SerializeField] private ParticleSystem smoke;

        [SerializeField] private Button continueFinishingButton;

        [SerializeField] private SectionPickHandler sectionPickHandler;

        /// <summary>
        /// Raw item text that still contains the '*' markers; reused when the correct sentence is
        /// rebuilt and as the key for itemMistakes.
        /// </summary>
        private string modelText;
        private Camera guiCam;
        private WispTarget wispTarget;
        /// <summary>
        /// Reused between trials; it is emptied by setting Length to 0.
        /// </summary>
        private StringBuilder correctSentence = new StringBuilder();

        protected override void Awake() {
            base.Awake();

            trialBehaviour.defaultTrialDelay = 0.5f; // make trial show slightly faster

            this.guiCam = Game.GetGUICamera();

            this.defaultColor = trialText.color;
            this.selectedIndices = new List<int>();
            this.correctIndices = new List<int>();
            this.crossImages = new Dictionary<int, GameObject>();

            this.trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }

        /// <summary>
        /// A correct answer already disables clicks in ApplySentence, so only a cancelled trial
        /// needs it here.
        /// </summary>
        private void OnTrialEnding() {
            if(trialResult == TrialResult.Canceled) {
                sectionPickHandler.enabled = false; // disable clicks even if trial canceled
            }
        }

        /// <summary>
        /// Writes the colour into the four quad vertices of each visible character of the word;
        /// spaces and other invisible characters have no quad and are skipped. Only the mesh colour
        /// arrays change, so callers must call UpdateVertexData afterwards, as OnClick and
        /// ApplySentence do.
        /// </summary>
        private void SetWordColor(int wordIndex, Color color) {
            TMP_TextInfo textInfo = trialText.textInfo;
            TMP_WordInfo word = textInfo.wordInfo[wordIndex];
            for (int i = word.firstCharacterIndex; i <= word.lastCharacterIndex; i++) {
                TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
                if (!charInfo.isVisible) continue;
                Color32[] vertexColors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;
                vertexColors[charInfo.vertexIndex + 0] = color;
                vertexColors[charInfo.vertexIndex + 1] = color;
                vertexColors[charInfo.vertexIndex + 2] = color;
                vertexColors[charInfo.vertexIndex + 3] = color;
            }
        }

        public override GameLevel GetLevelForTesting() {
            GameLevel level = new GameLevel("SectionPicking");
            // you can use '*' character in text to mark words as "correct" answers
            level.contentRawData.Add("Mistake* make the sentence correct.");
            level.contentRawData.Add("Mark the third* word!");
            // Split on spaces, the correct words here sit at positions 3 ("words*,"), 8
            // ("marks*."), 9 ("Correct*:") and 10 ("maybe*?").
            level.contentRawData.Add("Mark all the words*, that are before punctuation marks*. Correct*: maybe*?");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected internal override List<TrialItem> GenerateTrial() {
            // Resets everything from the previous trial, including markers still on screen, before
            // the new text is read.
            levelCanvas.gameObject.SetActive(true);
            applyButton.gameObject.SetActive(true);
            sectionPickHandler.enabled = true; // enable clicks
            correctIndices.Clear();
            selectedIndices.Clear();
            foreach (GameObject marker in crossImages.Values) {
                ObjectPool.Recycle(marker);
            }
            crossImages.Clear();

            List<TrialItem> items = activeTrial.Items;
            modelText = items[0].RichText;
            // Any '*' anywhere inside a space-separated token marks that whole token as correct.
            string[] words = modelText.Split(' ');
            for (int i = 0; i < words.Length; i++) {
                string word = words[i];
                if (word.Contains("*")) { // correct answers are marked with '*'
                    correctIndices.Add(i);
                }
            }

            trialText.text = modelText.Replace("*", string.Empty);
            // Forces TMP to lay out the text now, so textInfo word, line and character data exist
            // before the first click or GetTrialInfoString.
            trialText.ForceMeshUpdate();

            return items;
        }

        public void OnClick(Vector2 screenPosition) {
            int index = TMP_TextUtilities.FindNearestWord(trialText, screenPosition, guiCam);
            // A second click on a selected word deselects it, so each word can only be toggled on
            // or off.
            if (selectedIndices.Contains(index)) {
                // deselected by clicking again on the same word
                selectedIndices.Remove(index);
                // revert word color
                SetWordColor(index, defaultColor);
                // The entry exists because it was added when this word was selected.
                ObjectPool.Recycle(crossImages[index]);
                crossImages.Remove(index);
            } else {
                // new selection
                selectedIndices.Add(index);
                SetWordColor(index, selectedColor);

                Image wordCross = ObjectPool.Spawn(wordCrossPrefab);
                wordCross.transform.SetParent(levelCanvas.transform, false);
                crossImages[index] = wordCross.gameObject;

                TMP_TextInfo textInfo = trialText.textInfo;
                TMP_WordInfo word = textInfo.wordInfo[index];
                TMP_LineInfo lineInfo = new TMP_LineInfo();
                // Finds the line that fully contains the word. If no line matches, lineInfo keeps
                // the last line checked.
                for (int i = 0; i < textInfo.lineCount; i++) {
                    lineInfo = textInfo.lineInfo[i];
                    if (lineInfo.firstCharacterIndex <= word.firstCharacterIndex && 
                        lineInfo.lastCharacterIndex >= word.lastCharacterIndex) {
                        break;
                    }
                }
                // The box spans from the first character's left edge to the last character's right
                // edge, and from the line descender to the ascender. Every cross on a line
                // therefore has the same height.
                float ascender = lineInfo.ascender;
                float descender = lineInfo.descender;

                Vector3 lowerLeft = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[word.firstCharacterIndex].bottomLeft.x, descender, 0));
                Vector3 upperRight = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[word.lastCharacterIndex].topRight.x, ascender, 0));

                // The canvas origin is at its centre, so viewport coordinates become canvas units
                // as viewport times size minus half the size. For example, on a 1920-wide canvas,
                // viewport x 0.25 gives 480 - 960 = -480.
                RectTransform canvasRect = levelCanvas.transform as RectTransform;

                // world to viewport point
                Vector2 viewportLowerLeft = guiCam.WorldToViewportPoint(lowerLeft); // (0,0) lower left, (1,1) upper right

                // viewport point to canvas position
                Vector2 canvasLowerLeft = new Vector2(viewportLowerLeft.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                    viewportLowerLeft.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

                // world to viewport point
                Vector2 viewportUpperRight = guiCam.WorldToViewportPoint(upperRight); // (0,0) lower left, (1,1) upper right

                // viewport point to canvas position
                Vector2 canvasUpperRight = new Vector2(viewportUpperRight.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                    viewportUpperRight.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

                // The cross size is the canvas-space distance between the two corners.
                wordCross.rectTransform.sizeDelta = new Vector2(canvasUpperRight.x - canvasLowerLeft.x, canvasUpperRight.y - canvasLowerLeft.y);

                // word center in world coordinates
                Vector3 lowerLeftWithCanvasAndTextShift = (lowerLeft + upperRight) * 0.5f;

                // The position is set in world space at the centre of the box, while the size was
                // computed in canvas units.
                wordCross.transform.position = lowerLeftWithCanvasAndTextShift;
            }

            // Apply is only usable while at least one word is selected.
            applyButton.interactable = selectedIndices.Count > 0;

            // Pushes the colours written by SetWordColor to the rendered mesh.
            trialText.UpdateVertexData();

            UpdateWisp();
        }

        public void ApplySentence() {
            // Stays disabled until the next click re-evaluates the selection.
            applyButton.interactable = false;

            StringBuilder selection = new StringBuilder();
            TMP_TextInfo textInfo = trialText.textInfo;
            // Because selectedIndices has no duplicates, equal counts plus every selected index
            // being correct means an exact match. With correct {3,8}, selecting {3,9} fails on 9,
            // and selecting {3} fails on the count.
            bool isCorrect = selectedIndices.Count == correctIndices.Count;
            foreach (int index in selectedIndices) {
                if (selection.Length > 0) {
                    selection.Append('|');
                }
                // The reported selection is the words' text joined by '|' in click order.
                selection.Append(textInfo.wordInfo[index].GetWord());
                if (!correctIndices.Contains(index)) isCorrect = false;
            }

            if (isCorrect) {
                foreach (int index in selectedIndices) {
                    Vector3 position = GetWordWorldCenter(index);
                    Highlight(position, true);
                }
                UpdateTrialResult(true);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(selection.ToString(), true);
            } else {
                // highlight correct
                foreach (int index in selectedIndices) {
                    // On a wrong answer, selected words that are correct still get green particles
                    // and the others get red. All selected words are then reset so the player can
                    // pick again.
                    Vector3 position = GetWordWorldCenter(index);
                    if (correctIndices.Contains(index)) {
                        Highlight(position, true);
                    } else {
                        Highlight(position, false);
                    }
                    // revert word color
                    SetWordColor(index, defaultColor);
                    ObjectPool.Recycle(crossImages[index]);
                }
                UpdateTrialResult(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(selection.ToString(), false);
                // Applied once after the loop rather than per word; crossImages is cleared only
                // after every marker has been recycled.
                trialText.UpdateVertexData();
                crossImages.Clear();
            }

            // Cleared in both branches. After a wrong answer, clicks stay enabled for another
            // attempt.
            selectedIndices.Clear();

            if(isCorrect) { // correct, everything highlighted, go to finishing (correct answer)
                // With correctIndices empty, GetRobotClickPosition finds nothing left to click.
                correctIndices.Clear();
                sectionPickHandler.enabled = false; // disable clicks even after trial is ended
                trialBehaviour.EndTrial();
            }
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay) {
            applyButton.gameObject.SetActive(false);
            // Uses fixed waits of 0.7 and 0.6 seconds.
            yield return new WaitForSeconds(0.7f);

            foreach (GameObject wordMarker in crossImages.Values) {
                ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();
                Vector3 pos = wordMarker.transform.position;
                param.position = pos;
                // Each marker gets one smoke puff of default size at its centre, plus four
                // 0.2-size puffs within ±0.175 horizontally and ±0.075 vertically.
                smoke.Emit(param, 1);

                for (int i = 0; i < 4; i++) {
                    param.position = pos + new Vector3(Random.Range(-1f, 1f) * 0.175f, Random.Range(-1f, 1f) * 0.075f, 0f);
                    param.startSize = 0.2f;
                    smoke.Emit(param, 1);
                }
                ObjectPool.Recycle(wordMarker);
            }
            crossImages.Clear();

            yield return new WaitForSeconds(0.6f);

            correctSentence.Length = 0;
            // show correct
            const string CORRECT_MARKER = "*";
            // Marked words are dropped, but one trailing , . ! ? : or ; is kept and attached to
            // the text before it. For example, "Mark the third* word!" becomes "Mark the word!",
            // and "Mistake* make the sentence correct." becomes "Make the sentence correct." when
            // case changes are allowed.
            string[] words = modelText.Split(' ');
            foreach (string word in words) {
                bool correctWord = word.Contains(CORRECT_MARKER);
                if (correctWord) {
                    bool hasLastCharacterMark = (word.EndsWith(",") || word.EndsWith(".") || word.EndsWith("!") ||
                                                 word.EndsWith("?") || word.EndsWith(":") || word.EndsWith(";"));
                    if (hasLastCharacterMark) {
                        correctSentence.Append(word.Substring(word.Length-1));
                    }
                } else {
                    if (correctSentence.Length > 0) {
                        correctSentence.Append(" ");
                    }
                    // Only the word that starts an empty builder is capitalised; a leading kept
                    // punctuation mark makes the builder non-empty first.
                    bool setFirstWordLetterUppercase = correctSentence.Length == 0;
                    correctSentence.Append(word);
                    if (setFirstWordLetterUppercase && adaptation.levelSettings.itemSettings.allowChangeItemCase) {
                        correctSentence[0] = char.ToUpperInvariant(correctSentence[0]);
                    }
                }
            }

            trialText.SetText(correctSentence);

            continueFinishingButton.gameObject.SetActive(true);
            continueFinishingButton.interactable = true;
            // The coroutine polls every frame until ContinueFinishingTrial clears this flag.
            levelAnimPlaying = true;
            while (levelAnimPlaying) {
                yield return null;
            }
        }

        public void ContinueFinishingTrial() {
            continueFinishingButton.gameObject.SetActive(false);
            // Releases the wait loop at the end of HideTrialItemsAfterDelay.
            levelAnimPlaying = false;
            levelCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same line-based box as OnClick and returns its centre in world space.
        /// </summary>
        private Vector3 GetWordWorldCenter(int wordIndex) {
            TMP_TextInfo textInfo = trialText.textInfo;
            TMP_WordInfo word = textInfo.wordInfo[wordIndex];
            TMP_LineInfo lineInfo = new TMP_LineInfo();
            for (int i = 0; i < textInfo.lineCount; i++) {
                lineInfo = textInfo.lineInfo[i];
                if (lineInfo.firstCharacterIndex <= word.firstCharacterIndex && lineInfo.lastCharacterIndex >= word.lastCharacterIndex) {
                    break;
                }
            }
            float ascender = lineInfo.ascender;
            float descender = lineInfo.descender;
            Vector3 lowerLeft = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[word.firstCharacterIndex].bottomLeft.x, descender, 0f));
            Vector3 upperRight = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[word.lastCharacterIndex].topRight.x, ascender, 0f));
            return (lowerLeft + upperRight) * 0.5f;
        }

        private void Highlight(Vector3 position, bool correct) {
            ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();
            param.position = position;
            param.startColor = correct ? Color.green : Color.red;
            highlightParticles.Emit(param, 1);
            param.startColor = Color.white;
            // A second, white particle at a third of the configured start size is layered on the
            // coloured one.
            param.startSize = highlightParticles.main.startSize.constant * 0.33f;
            highlightParticles.Emit(param, 1);
        }

        protected override void RecordItemMistake() {
            // The first try of a practice trial is not counted, and a trial already judged wrong
            // before is not counted again.
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1) return;
            if (trialResultBefore == TrialResult.Wrong) return;
            int mistakes;
            // TryGetValue leaves mistakes at 0 for a text not seen yet, so the first mistake
            // stores 1.
            itemMistakes.TryGetValue(modelText, out mistakes);
            mistakes += 1;
            itemMistakes[modelText] = mistakes;
        }

        protected override string GetTrialInfoString() {
            StringBuilder sb = new StringBuilder();
            // Guards against reading textInfo before the text has been laid out. Once a correct
            // answer clears correctIndices, the result is an empty string.
            if (trialText.textInfo.wordCount > 0 && correctIndices.Count > 0 && trialText.textInfo.characterCount > 0) {
                for (int i = 0; i < correctIndices.Count; i++) {
                    TMP_WordInfo wordInfo = trialText.textInfo.wordInfo[correctIndices[i]];
                    if (sb.Length > 0) {
                        sb.Append('\n');
                    }
                    sb.Append(wordInfo.GetWord());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the next click that moves the selection toward the answer. First it picks any
        /// selected word that is not correct, clicking its marker centre to deselect it. Then it
        /// picks any correct word that is still unselected. It returns false when clicks are
        /// disabled or the selection already matches.
        /// </summary>
        public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos) {
            // not yet initialized module -> fallback to button robot

            if (sectionPickHandler.enabled) {
                foreach (KeyValuePair<int, GameObject> crossImage in crossImages) {
                    // select incorrect or excess words first, if exists
                    if (!correctIndices.Contains(crossImage.Key)) {
                        clickable = trialText.gameObject;
                        clickPos = guiCam.WorldToScreenPoint(crossImage.Value.transform.position);
                        return true;
                    }
                }

                for (int i = 0; i < correctIndices.Count; i++) {
                    int correctIndex = correctIndices[i];
                    if (!crossImages.ContainsKey(correctIndex)) {
                        Vector3 wordWorldPoint = GetWordWorldCenter(correctIndex);
                        Vector3 screenPoint = guiCam.WorldToScreenPoint(wordWorldPoint);
                        clickable = trialText.gameObject;
                        clickPos = screenPoint;
                        return true;
                    }
                }
            }

            clickable = null;
            clickPos = Vector3.zero;
            return false;
        }

        public WispTarget GetWispTarget() {
            // The target object is created lazily once and then reused.
            if (wispTarget == null) {
                GameObject wispObject = new GameObject("WispTarget");
                wispTarget = wispObject.AddComponent<WispTarget>();
            }

            GameObject clickable;
            Vector3 clickPos;
            // Points at the next useful word click while clicks are enabled; otherwise it falls
            // back to the apply button.
            if (sectionPickHandler.enabled && GetRobotClickPosition(out clickable, out clickPos)) {
                wispTarget.transform.position = guiCam.ScreenToWorldPoint(clickPos);
                return wispTarget;
            }

            wispTarget.transform.position = applyButton.transform.position;
            return wispTarget;
        }
    }
}
