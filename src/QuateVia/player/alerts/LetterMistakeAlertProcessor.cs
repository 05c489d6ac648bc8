/*
 * Finds pairs of letters a player confuses with each other and sets at most one alert per letter
 * case. OnPlayerDataProcessBegin creates a fresh record per configured letter in each case and
 * shares it between a main map and a temp map. OnPlayerDataProcessTrial records trials through the
 * temp maps, drops letters that have enough trials, and stops the run once both maps are empty.
 * OnPlayerDataProcessEnd compares every letter pair in the main maps, which keep the dropped
 * records, and replaces each case's alert with the worst confusions.
 */
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player.alerts
{

public class LetterMistakeAlertProcessor : IProcessPlayerData
{
    public const string ALERT_LETTER_MISTAKES_UPPERCASE = "letterMistakes";
    public const string ALERT_LETTER_MISTAKES_LOWERCASE = "letterMistakesLower";

    public const float MISTAKE_PERFORMANCE_THRESHOLD = 0.06f;

    /// <summary>
    /// The main maps keep every letter's record for the end-of-run analysis; the Temp maps hold the
    /// same objects but lose letters that have collected enough trials.
    /// </summary>
    protected Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfUpperCase;
    protected Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfLowerCase;
    Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfUpperCaseTemp;
    Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfLowerCaseTemp;
    string[] lettersUpper;
    string[] lettersLower;

    /// <summary>
    /// Each letter is kept in both cases; letters that differ only in case, such as a and A,
    /// collapse into one map key in OnPlayerDataProcessBegin.
    /// </summary>
    public LetterMistakeAlertProcessor(string[] letters)
    {
        letterPerfUpperCase = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
        letterPerfLowerCase = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
        letterPerfUpperCaseTemp = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
        letterPerfLowerCaseTemp = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
        lettersUpper = new string[letters.Length];
        lettersLower = new string[letters.Length];
        for (int i = 0; i < letters.Length; i++)
        {
            lettersUpper[i] = letters[i].ToUpperInvariant();
            lettersLower[i] = letters[i].ToLowerInvariant(); 
        }

    }

    public void OnPlayerDataProcessBegin(Player player)
    {
        letterPerfUpperCase.Clear();
        letterPerfLowerCase.Clear();

        letterPerfUpperCaseTemp.Clear();
        letterPerfLowerCaseTemp.Clear();

        foreach (var key in lettersUpper)
        {
            // The same instance goes into both maps, so counts added through the temp map also
            // appear in the main map.
            LearnedLettersScreen.LetterPerformance letterPerf = new LearnedLettersScreen.LetterPerformance();
            letterPerfUpperCase[key] = letterPerf;
            letterPerfUpperCaseTemp[key] = letterPerf;
        }
        foreach (var key in lettersLower)
        {
            LearnedLettersScreen.LetterPerformance letterPerf = new LearnedLettersScreen.LetterPerformance();
            letterPerfLowerCase[key] = letterPerf;
            letterPerfLowerCaseTemp[key] = letterPerf;
        }
    }

    public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
    {

        if (trial.answer == null)
        {
            return true;
        }

        if (letterPerfUpperCaseTemp.Count > 0)
        {
            ProcessTrial(ItemCase.UpperCase, letterPerfUpperCaseTemp, trial);
        }
        if (letterPerfLowerCaseTemp.Count > 0)
        {
            ProcessTrial(ItemCase.LowerCase, letterPerfLowerCaseTemp, trial);
        }
        // Returning false once both temp maps are empty tells the caller that no further trials
        // are needed.
        return letterPerfUpperCaseTemp.Count > 0 || letterPerfLowerCaseTemp.Count > 0;
    }

    public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
    {
        return false;
    }

    public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
    {
        return false;
    }

    /// <summary>
    /// Targets must match a map key exactly, so a target only counts in the map whose case it
    /// matches.
    /// </summary>
    void ProcessTrial(ItemCase upperCase, Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerf, ProtoMiniLogTrial trial)
    {
        string target = trial.target;

        LearnedLettersScreen.LetterPerformance letterPerfT;
        if (target != null && letterPerf.TryGetValue(target, out letterPerfT))
        {
            // Once trialCount exceeds 50, the next trial for that letter removes it from the temp
            // map without being counted, and the record stays in the main map.
            if (letterPerfT.trialCount > 50)
            {
                letterPerf.Remove(target); 
                return;
            }
            if (trial.answerWasCorrect)
            {
                letterPerfT.AddCorrect();
            }
            else
            {
                // A wrong trial whose answer equals the target records no wrong answer, though
                // trialCount still rises below.
                if (target != trial.answer)
                {
                    letterPerfT.AddInCorrect(trial.answer);
                }
            }
            letterPerfT.trialCount++;
        }
    }

    public virtual void OnPlayerDataProcessEnd(Player player)
    {
        HandleAlerts(player, ItemCase.LowerCase, ALERT_LETTER_MISTAKES_LOWERCASE);
        HandleAlerts(player, ItemCase.UpperCase, ALERT_LETTER_MISTAKES_UPPERCASE);

    }

    /// <summary>
    /// Checks each unordered pair of letters once, takes the confusion rate in both directions and
    /// keeps the larger. Pairs at or below the threshold are dropped, and the result is sorted from
    /// the highest rate down.
    /// </summary>
    List<LetterMistake> GetLetterMistakes(ItemCase letterCase)
    {
        List<LetterMistake> letterMistakes = new List<LetterMistake>();
        Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerf = letterCase == ItemCase.LowerCase ? letterPerfLowerCase : letterPerfUpperCase;

        foreach (KeyValuePair<string, LearnedLettersScreen.LetterPerformance> a in letterPerf)
        {
            foreach (KeyValuePair<string, LearnedLettersScreen.LetterPerformance> b in letterPerf)
            {
                // Each letter has its own record object, so equal values mean the same letter.
                if (a.Value == b.Value)
                {
                    continue;
                }

                string letterA = a.Key;
                string letterB = b.Key;

                // The nested loops reach every pair twice, as (A,B) and (B,A), and this check
                // skips the second visit.
                bool mistakeExists = letterMistakes.Exists(m =>
                {
                    return (m.letter.Equals(letterA) && m.mistake.Equals(letterB)) ||
                        (m.letter.Equals(letterB) && m.mistake.Equals(letterA));
                });
                if (mistakeExists)
                {
                    continue;
                }

                float performanceAToB = GetPerformance(letterPerf, a.Key, b.Key);
                float performanceBToA = GetPerformance(letterPerf, b.Key, a.Key);
                float maxPerformance = Mathf.Max(performanceAToB, performanceBToA);
                
                if (maxPerformance <= MISTAKE_PERFORMANCE_THRESHOLD) 
                {
                    continue;
                }

                LetterMistake m;
                // The ordinally smaller letter is stored first, whichever direction had the higher
                // rate.
                if (string.CompareOrdinal(letterA, letterB) <= 0)
                {
                    m = new LetterMistake(letterA, letterB, maxPerformance);
                }
                else
                {
                    m = new LetterMistake(letterB, letterA, maxPerformance);
                }

                letterMistakes.Add(m);
            }
        }

        letterMistakes.Sort((LetterMistake a, LetterMistake b) =>
        {
            return -a.wrongPercentage.CompareTo(b.wrongPercentage);
        });

        return letterMistakes;
    }

    void HandleAlerts(Player player, ItemCase letterCase, string alertID)
    {
        player.Alerts.RemoveAlert(alertID);

        // An empty list leaves the alert removed above.
        List<LetterMistakeAlertProcessor.LetterMistake> letterMistakes = GetLetterMistakes(letterCase);
        if (letterMistakes.Count <= 0)
        {
            return;
        }

        LetterMistakesAlert letterAlert = new LetterMistakesAlert();

        // Only the five highest rates go into the alert.
        for (int i = 0, limit = Mathf.Min(5, letterMistakes.Count); i < limit; i++)
        {
            letterAlert.Mistakes.Add(letterMistakes[i]);
        }

        // The list is sorted in descending order, so the first entry sets the level: 0.3 gives
        // High, 0.12 gives Medium, and exactly 0.1 stays Low because Medium needs more than 0.1.
        float wrongPercentage = letterMistakes[0].wrongPercentage;

        letterAlert.AlertLevel = PlayerAlertLevel.LowAlert;

        if (wrongPercentage >= 0.25f)
        {
            letterAlert.AlertLevel = PlayerAlertLevel.HighAlert;
        }
        else if (wrongPercentage > 0.1f)
        {
            letterAlert.AlertLevel = PlayerAlertLevel.MediumAlert;
        }
        player.Alerts.SetAlert(alertID, letterAlert);

    }

    /// <summary>
    /// Share of all answers to target that were recorded under distractor. For example, 18 correct
    /// and 2 wrong, both stored under distractor, gives 2/20 = 0.1, above the 0.06 threshold. A
    /// missing record, ten or fewer answers, or no entry for distractor gives 0.
    /// </summary>
    float GetPerformance(Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerformance,
        string target, string distractor)
    {
        LearnedLettersScreen.LetterPerformance letterPerf = null;
        letterPerformance.TryGetValue(target, out letterPerf);
        if (letterPerf != null)
        {
            if (letterPerf.correctCount + letterPerf.wrongCount <= 10)
            {
                return 0;
            }
            int wrongAnswers = 0;
            if (letterPerf.wrongAnswers.TryGetValue(distractor, out wrongAnswers))
            {
                return wrongAnswers / (float)(letterPerf.wrongCount + letterPerf.correctCount);
            }
        }
        return 0;
    }

    /// <summary>
    /// One confused pair: the two letters in ordinal order and the larger of the two directional
    /// confusion rates.
    /// </summary>
    public class LetterMistake
    {
        public string letter;
        public string mistake;
        public float wrongPercentage;

        public LetterMistake(string letter, string mistake, float wrongPercentage)
        {
            this.letter = letter;
            this.mistake = mistake;
            this.wrongPercentage = wrongPercentage;
        }

    }

}

}
