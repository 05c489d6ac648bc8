/*
 * Builds the grid of letter tiles that shows which letters the player knows, and marks unknown
 * letters by their past error rate taken from the player's mini logs. Start settles the display
 * case and calls Show. Show rebuilds letterPerformance through ComputeLetterPerformance and
 * AnalyzeLogs, creates and marks a LearnedLetter per letter, lays the tiles out, and plays the
 * effect for letters listed in the static newLetters, which it then clears. A tile click arrives
 * through LearnedLetter.PlaySound in LetterClicked, which tints every other tile by how often it
 * was confused with the clicked one. ChangeCase and BackgroundClicked clear that highlight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LearnedLettersScreen : GameModule
{
    /// <summary>
    /// Show marks a tile known at or above this level, whereas GetLettersKnownInAnyCase needs a
    /// level strictly above it.
    /// </summary>
    public const float LETTER_KNOWN_THRESHOLD = 4.0f;
    /// <summary>
    /// Used three ways: as the floor of the error-rate normaliser, as the per-trial weight (ten
    /// trials give full weight), and as the divisor that scales a confusion rate into a 0..1 red
    /// amount.
    /// </summary>
    public const float WORST_PERFORMANCE = 0.1f;

    /// <summary>
    /// Tile GameObjects in layout order; cleared and refilled by each Show.
    /// </summary>
    private List<GameObject> letters = new List<GameObject>();
    public GameObject letterPrefab;
    public GameObject learnedLetterEffectPrefab;
    public GameObject LettersList;
    public GameObject backgroundButton;
    public Canvas letterCanvas;

    /// <summary>
    /// Static, so entries added before this screen loads are picked up by the next Show; Show
    /// clears it and OnDestroy replaces it.
    /// </summary>
    public static List<string> newLetters = new List<string>();
    /// <summary>
    /// The tile currently enlarged, or null; at most one at a time.
    /// </summary>
    LearnedLetter highlighted = null;

    /// <summary>
    /// Keyed by the case-converted letters, so every letter shown on screen has an entry even
    /// without any trials.
    /// </summary>
    Dictionary<string, LetterPerformance> letterPerformance;

    //Mirror what ProtoItemDistractorKnowledge and ProtoDistractorData contain and how they're used
    public class LetterPerformance
    {
        /// <summary>
        /// trialCount also counts wrong trials whose answer equalled the target, so correctCount
        /// plus wrongCount can be below it.
        /// </summary>
        public int trialCount = 0;
        public int correctCount = 0;
        public int wrongCount = 0;
        /// <summary>
        /// Maps each case-filtered wrong answer to how often it was given.
        /// </summary>
        public Dictionary<string, int> wrongAnswers = new Dictionary<string, int>();
        internal void AddCorrect()
        {
            this.correctCount += 1;
        }

        internal void AddInCorrect(string mistakenAnswer)
        {
            this.wrongCount += 1;
            var count = 0;
            // TryGetValue leaves count at 0 for an unseen answer, so the first mistake stores 1.
            wrongAnswers.TryGetValue(mistakenAnswer, out count);
            count += 1;
            wrongAnswers[mistakenAnswer] = count;
        }
    }

    /// <summary>
    /// Static so the chosen case survives the screen being reloaded.
    /// </summary>
    public static ItemCase letterCaseSetting = ItemCase.Undefined;

    private bool testMode = false;

    public void ChangeCase()
    {
        // The highlight is cleared first because Show destroys and rebuilds every tile.
        BackgroundClicked();
        if (letterCaseSetting == ItemCase.LowerCase)
        {
            // Any setting other than LowerCase switches to LowerCase on the next call.
            letterCaseSetting = ItemCase.UpperCase;
        }
        else {
            letterCaseSetting = ItemCase.LowerCase;
        }
        Show();
    }



    private void Start()
    {
        // A saved choice is kept only while the player's case setting is CaseSensitive; any other setting
        // overrides it.
        if (letterCaseSetting == ItemCase.Undefined || PlayerHandler.CurrentPlayer.progress.GetLetterCase() != ItemCase.CaseSensitive)
        {
            // Undefined is replaced on first use as well.
            letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }
        if (letterCaseSetting == ItemCase.CaseSensitive)
        {
            // CaseSensitive is shown as upper case.
            letterCaseSetting = ItemCase.UpperCase;
        }
        Show();
    }

    internal static int GetLettersKnownInAnyCase()
    {
        // Counts a letter when either its upper- or lower-case form is known, regardless of the
        // current display case.
        var targetLetters = QuateVia.game.GameSettings.generalSettings.letterScreenLetters;

        int result = 0;

        for (int i = 0; i < targetLetters.Length; i++)
        {
            var letter = targetLetters[i];
            if (PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant()) > LETTER_KNOWN_THRESHOLD 
                || PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()) > LETTER_KNOWN_THRESHOLD)
            {
                result++;
            }
        }

        return result;
    }

    void Show()
    {

        if (testMode) newLetters.Add(HandleLetterCase("s"));
        if (testMode) newLetters.Add(HandleLetterCase("k"));

        if (testMode)  UnityEngine.Random.InitState(4123123);  //to make sure blinking is always the same for same num of letters

        // New letters make the progress feedback module run after this screen.
        if (QuateVia.game.GameSettings.adventureMapSettings.collectProgress && newLetters.Count > 0)
        {
            GameHandler.Instance.QueueModule(SceneName.ProgressFeedback);
        }

        var miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
        // The settings array is converted in place, so the shared settings keep the last display
        // case.
        var targetLetters = QuateVia.game.GameSettings.generalSettings.letterScreenLetters;
        //modify letters to upper/lower case if needed
        for (int i = 0; i < targetLetters.Length; i++)
            targetLetters[i] = HandleLetterCase(targetLetters[i]);

        // Passed the converted letters, so the performance keys match the tile letters looked up
        // below.
        ComputeLetterPerformance(miniLogs, targetLetters);


        //Calculate the normalized performance for each letter
        float letterPerformanceNormalisationValue = LearnedLettersScreen.WORST_PERFORMANCE;

        // The normaliser becomes the worst error rate among the letters, never below 0.1; a letter
        // with no trials gives 0/0 = NaN, which fails the comparison and is ignored.
        foreach (var kvPair in letterPerformance)
        {
            var errorRate = (float)kvPair.Value.wrongCount / (float)kvPair.Value.trialCount;
            if (errorRate > letterPerformanceNormalisationValue)
            {
                letterPerformanceNormalisationValue = errorRate;
            }
        }


        //remove letters that are already there
        for (int i = LettersList.transform.childCount - 1; i >= 0; i--)
        {
            // remove sub GameObject
            Destroy(LettersList.transform.GetChild(i).gameObject);
        }

        // The first new letter animates after 1 s and each further one a second later.
        float delay = 1;
        bool animateNew = false;

        letters.Clear();
        foreach (var letter in targetLetters){

            LetterPerformance perf = letterPerformance[letter];

            float knowLevel;
            // Upper and lower case read their own knowledge; any other setting takes the better of
            // the two.
            if (letterCaseSetting == ItemCase.UpperCase)
            {
                knowLevel = PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant());
            } else if (letterCaseSetting == ItemCase.LowerCase)
            {
                knowLevel = PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant());
            } else
            {
                knowLevel = Mathf.Max(PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant()));
            }

            if (testMode)  knowLevel = UnityEngine.Random.Range(0, 10);

            GameObject instance = Instantiate(letterPrefab);
            TextMeshProUGUI textField = instance.GetComponentInChildren<TextMeshProUGUI>();
            textField.text = letter;
            LearnedLetter ll = instance.GetComponent<LearnedLetter>();
            // Tries the letter-sound folder first and falls back to the general sound folder.
            ll.init(letter, "sound/kirjainaanet", "sound",this);
            // Sets the starting tint before MarkAsKnown overrides it.
            ll.ResumeDistractor();
           
            if (newLetters.Contains(letter)) //new letter that was learned in a previous game
            { 
                // New letters skip the known/problem marking, since the coroutine handles their
                // look.
                animateNew = true;
                StartCoroutine(learnedLetterEffect(instance, delay));
                delay += 1;
            }
            else if (knowLevel >= LETTER_KNOWN_THRESHOLD)
            {
                ll.MarkAsKnown(true);
            } else
            {
                float markAsProblematic = 0;
                if (perf.trialCount > 0 && letterPerformanceNormalisationValue > 0.05f)
                {
                    // Example: 5 trials with 2 wrong and a worst rate of 0.5 give a rate of 0.4, a
                    // weight of min(1, 0.5) = 0.5 and a value of 0.4, so the warning sign shows at
                    // scale 0.56.
                    var errorRate = (float)perf.wrongCount / (float)perf.trialCount;
                    var sampleSizeWeight = Mathf.Min(1f, perf.trialCount*LearnedLettersScreen.WORST_PERFORMANCE);
                    markAsProblematic =  sampleSizeWeight * (errorRate/letterPerformanceNormalisationValue);
                }
                // Values under 0.1 hide the warning sign.
                ll.MarkAsProblematic(markAsProblematic);

                ll.MarkAsKnown(false);
            }

            // false keeps the tile's local values so the layout below can set them in the parent's
            // space.
            instance.transform.SetParent(LettersList.transform, false);
            letters.Add(instance);
        }

        //arrange the letters into a grid that is as square as possible
        RectTransform parent = LettersList.GetComponent<RectTransform>();
        float width = parent.rect.width;
        float height = parent.rect.height;
        //we need a solution where lettersH*lettersW = letters.Count
        //and intended lettersH/lettersW = width/height.
        //Remains to solve unknown hLetters:
        //lettersH*lettersW = letters.Count
        //lettersW = letters.Count/lettersH
        //lettersH/ (letters.Count/lettersH) = width/height
        //(lettersH*lettersH)/letters.Count) = width/height
        //lettersH*lettersH = width/height*letters.Count
        //lettersH = sqrt(width/height*letters.Count) <=
        float numLettersS = Mathf.Sqrt(letters.Count / (width * height));
        // Columns = sqrt(count × width / height). For 29 letters in a 1000×500 area this gives
        // 7.62 columns and 3.81 rows.
        float numLettersH = numLettersS * width;
        float numLettersV = letters.Count / numLettersH;

        //Can we make it nicer by CeilToInt NlettersH or NlettersV?
        if(Mathf.Abs(Mathf.CeilToInt(numLettersH) - numLettersH) < Mathf.Abs(Mathf.CeilToInt(numLettersV) - numLettersV))
        {
            numLettersH = Mathf.CeilToInt(numLettersH);
            numLettersV = Mathf.CeilToInt(letters.Count/numLettersH);
        } else
        {
            numLettersV = Mathf.CeilToInt(numLettersV);
            numLettersH = Mathf.CeilToInt(letters.Count / numLettersV);
        }
        //arrange trials
        var x = 0;
        var y = 0;

        // Cell size in the parent's local units.
        float letterW = width/numLettersH;
        float letterH = height/numLettersV;

        foreach (var letter in letters)
        {
            RectTransform rect = letter.GetComponent<RectTransform>();
            rect.localScale = new Vector3(1, 1, 1);
            // Fills row by row from the top-left, with each tile centred in its cell;
            // rect.position.x is the rect's left edge.
            rect.localPosition = new Vector3(parent.rect.position.x + (x + 0.5f) * letterW, parent.rect.yMax - (y + 0.5f) * letterH, 0);

            //modify to fit spaces
            float parentToChildRatio = (0.9f)*Mathf.Min(letterH / rect.rect.height, letterW / rect.rect.width);
            // The tile is scaled to 90% of the tighter of the two fits, so it keeps its aspect
            // ratio and leaves a margin.
            rect.localScale = new Vector3(parentToChildRatio, parentToChildRatio, parentToChildRatio);


            x++;
            // Wraps to the next row after numLettersH tiles.
            if (x >= numLettersH)
            {
                y++;
                x = 0;
            }
        }

        if (animateNew)
        {
            EnableButtons(false);
            // After the loop, delay is one more than the number of new letters, so with two new
            // letters the effects start at 1 s and 2 s and the buttons return at 3 s.
            StartCoroutine(EnableButtons(delay));
        }

        foreach(var l in newLetters)
        {
            // One progress entry is added per new letter before the list is cleared, so the
            // letters are not celebrated twice.
            ProgressFeedbackModule.AddProgress(0);
        }
        newLetters.Clear();
    }

    private void ComputeLetterPerformance(List<ProtoMiniLog> logs, string[] letters)
    {
        // Both dictionaries share the same LetterPerformance objects, so AnalyzeLogs can drop
        // letters from the temporary one when they reach the cap while their counts stay in
        // letterPerformance.
        letterPerformance = new Dictionary<string, LetterPerformance>();
        Dictionary<string, LetterPerformance> letterPerformanceTemp = new Dictionary<string, LetterPerformance>();
        foreach (var letter in letters){
            var lp = new LetterPerformance();
            letterPerformance[letter] = lp;
            letterPerformanceTemp[letter] = lp;
        }
        AnalyzeLogs(logs, letterPerformanceTemp);
    }

    string HandleLetterCase(string letter)
    {
        if(letterCaseSetting == ItemCase.LowerCase)
        {
            return letter.ToLowerInvariant();
        }
        else if(letterCaseSetting == ItemCase.UpperCase || letterCaseSetting == ItemCase.CaseSensitive)
        {
            // CaseSensitive maps to upper case; Undefined leaves the letter unchanged.
            return letter.ToUpperInvariant();
        } else
        {
            return letter;
        }

    }

    string FilterLetterCase(string letter)
    {
        if (letterCaseSetting == ItemCase.LowerCase || letterCaseSetting == ItemCase.UpperCase)
        {
            return letter;  //use case is the same, letter case is filtered in the TMP object
        }
        else 
        {
            // With no single display case, targets and answers are compared in upper case.
            return letter.ToUpperInvariant();
        }
    }

    void AnalyzeLogs(List<ProtoMiniLog> logs, Dictionary<string, LetterPerformance> letterPerformanceTemp)
    {
        foreach (var log in logs)
        {
            // Walks each log's trials from the end backward, so the per-letter cap keeps the
            // entries nearest each log's end.
            for (var i = log.trials.Count - 1; i >= 0; i--)
            {
                var miniLog = log.trials[i];
                // Trials lacking an answer or a target are skipped.
                if (miniLog.answer != null && miniLog.target != null)  //not a dull trial for some reason
                {
                    var letter = FilterLetterCase(miniLog.target);
                    LetterPerformance performance;
                    // Targets that are not on screen, or that have already reached the cap, are
                    // ignored.
                    if (letterPerformanceTemp.TryGetValue(letter, out performance))
                    {
                        // A letter is dropped on the first matching trial after 51 have been
                        // counted, and scanning ends once every letter has been dropped.
                        if (performance.trialCount > 50)  //we don't need more trials of any one character
                        {
                            letterPerformanceTemp.Remove(letter);
                            if (letterPerformanceTemp.Count == 0)  //nothing more to count
                            {
                                return;
                            }
                            else
                                continue;
                        }

                        if (miniLog.answerWasCorrect)
                        {
                            performance.AddCorrect();
                        }
                        else
                        {
                            var answer = miniLog.answer;
                            // A wrong trial whose answer equals the target adds nothing to either
                            // count but still counts as a trial.
                            if (answer != letter)
                            {
                                performance.AddInCorrect(FilterLetterCase(miniLog.answer));
                            } else
                            {
                                //need more data, should not be possible that target answer appears in case 1/2 which target is not in 
                            }
                        }


                        performance.trialCount += 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the Button component on every tile and on the background; the float overload
    /// re-enables them after a wait.
    /// </summary>
    private void EnableButtons(bool value)
    {
        foreach (var s in letters)
        {
            s.GetComponent<Button>().enabled = value;
        }
        backgroundButton.GetComponent<Button>().enabled = value;
    }

    public IEnumerator EnableButtons(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        EnableButtons(true);
    }

    /// <summary>
    /// Shows the tile as unknown, spawns the effect after the wait, marks the tile known 0.3 s
    /// later, and shows the potion 1.5 s after that when progress is collected. The null checks
    /// stop the coroutine if the tile was destroyed by a rebuild.
    /// </summary>
    public IEnumerator learnedLetterEffect(GameObject letterObject, float waitTime)
    {
        LearnedLetter l = letterObject.GetComponent<LearnedLetter>();
        l.MarkAsKnown(false);

        yield return new WaitForSeconds(waitTime);

        if (letterObject == null) yield break;

        var effect = Instantiate(learnedLetterEffectPrefab);
        effect.transform.SetParent(letterObject.transform, false);
        yield return new WaitForSeconds(0.3f);

        if (letterObject == null) yield break;
        l.MarkAsKnown(true);

        if (QuateVia.game.GameSettings.adventureMapSettings.collectProgress)
        {
            yield return new WaitForSeconds(1.5f);
            l.ShowPotion();
        }

    }

    public void OnDestroy()
    {
        // Replaced with a new list so the static does not carry letters into a later screen.
        newLetters = new List<string>();
    }

    public override bool ExitModule(){
        GameHandler.Instance.StartNextModule();
        return true;
    }

    public void BackgroundClicked()
    {
        if (highlighted != null)
        {
            highlighted.ReturnToNormal();
            highlighted = null;
        }
        foreach(var ll in letters)
        {
            // Every tile returns to its known or unknown tint, dropping any red confusion marking.
            ll.GetComponent<LearnedLetter>().ResumeDistractor();
        }
    }

    public void LetterClicked(LearnedLetter o)
    {
        // Clicking the highlighted tile again changes nothing.
        if (highlighted == o) return;

        if (highlighted != null)
        {
            highlighted.ReturnToNormal();
        }
        o.Highlight();
        highlighted = o;


        if (testMode)  UnityEngine.Random.InitState(o.gameObject.GetInstanceID());

        foreach (var ll in letters)
        {
            if (ll == o.gameObject) continue;

            float redAmount = 0f;
            LearnedLetter current = ll.GetComponent<LearnedLetter>();

            //check how often the current letter and the highlighted one have been confused with each other

            var confusionFromTargetToDistractor = GetPerformance(FilterLetterCase(o.item.RichText), FilterLetterCase(current.item.RichText));
            var confusionFromDistractorToTarget = GetPerformance(FilterLetterCase(current.item.RichText), FilterLetterCase(o.item.RichText));
            // The worse direction of confusion is used and divided by 0.1, so a 4% confusion rate
            // becomes 0.4.
            var confusion = Mathf.Max(confusionFromTargetToDistractor, confusionFromDistractorToTarget) / LearnedLettersScreen.WORST_PERFORMANCE;

            //opacity model:
            //1) worst possible performance gets full opacity
            //2) values above the cutoff are amplified and clamped to full opacity
            redAmount = confusion;

            if(testMode && UnityEngine.Random.Range(0,3) == 0)
            {
                redAmount = UnityEngine.Random.Range(0f, 1f);
            }

            //empiricially chosen cutoff point
            if (redAmount < 0.3f) redAmount = 0;
            else
                redAmount = Mathf.Min(1,1.5f*redAmount);
            // Below 0.3 a tile gets no red; above it the value is multiplied by 1.5 and capped at
            // 1, so 0.4 gives 0.6 and 0.2 gives 0.
            current.SetDistractorMode(redAmount);
        }
    }

    /// <summary>
    /// Returns the share of the target's counted correct and wrong answers that were this
    /// distractor, or 0 when the target has no entry or was never confused with it; a stored
    /// distractor implies a wrongCount of at least 1, so the divisor is never zero.
    /// </summary>
    private float GetPerformance(String target, String distractor)
    {
        LetterPerformance lp = null;

        letterPerformance.TryGetValue(target,out lp);

        if (lp != null)
        {
            int val = 0;
            if (lp.wrongAnswers.TryGetValue(distractor, out val))
            {
                return (float)val / (float)(lp.wrongCount+lp.correctCount);
            }
        }
        return 0;
    }

    /**
     * Returns the number of times an item needs to be displayed in order to remove it from current DItem
     */
    private int CountDistractorRequiredTries(ProtoItemDistractorKnowledge idk, String item)
    {
        ProtoDistractorData data = null;
        if (idk.distractorData.TryGetValue(item, out data))
        {
            // Appearances without a wrong selection must reach twice the wrong selections plus
            // one. For example, 5 appearances with 2 wrong leave 3 against a requirement of 5, so
            // 2 more are needed, while 10 appearances with 3 wrong need none.
            int currentWithoutProblems = data.timesAppearedInAllTrials - data.timesWronglySelected;
            int requiredWithoutProblems = data.timesWronglySelected * 2 + 1;
            if (currentWithoutProblems < requiredWithoutProblems)
            {
                return requiredWithoutProblems - currentWithoutProblems;
            }
        }
        // An item with no distractor data needs no further tries.
        return 0;
    }
}
