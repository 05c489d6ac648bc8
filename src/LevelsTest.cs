/*
 * Simulates 100 rounds of level choice and adaptation with a fresh player, answering each trial
 * correctly with the given probability, and logs the first targets that appeared. Each round takes
 * the first of four chosen levels, runs up to 20 trials through its adaptation and ends it as
 * passed. The list all gathers targets across rounds, so each round logs only targets not seen in
 * earlier rounds.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;

public class LevelsTest : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void StartTest(float correctPercentage)
    {
        var tries = 100;
        // Sets the global current player to a new player with id 1, which stays in place after the
        // test.
        PlayerHandler.CurrentPlayer = new Player(1L);
        
        List<string> all = new List<string>();
        
        for(int i = 0; i < tries; i ++)
        {
            List<GameLevel> levels = GameSettings.levelSelection.levelChooser.FindNextPlayLevels(4, new DefaultGenericModuleChooser(), null);
        
            List<string> anss = new List<string>();

            GameLevel pickedLevel = levels[0];
        
            var adaptation = AdaptationBase.CreateAdaptationInstance(pickedLevel);

            adaptation.SetupAdaptation();
            Trial trial;

            int tr = 0;
            // Ends at the first null trial or after 20 answered trials.
            while ((trial = adaptation.GetNextTrial()) != null &&  tr < 20)
            {
                if (!all.Contains(trial.firstTarget.RichText))
                {
                    all.Add(trial.firstTarget.RichText);
                    anss.Add(trial.firstTarget.RichText);
                }

                List<string> targets = new List<string>() { trial.firstTarget.RichText };
                List<string> distractors = new List<string>();
                
                foreach (var distractor in trial.GetDistractors())
                {
                    distractors.Add(distractor.RichText);
                }

                // correctPercentage is a fraction, e.g. 0.8 answers about 80% of trials correctly,
                // and 1 or more answers all of them.
                if (Random.Range(0f, 1f) < correctPercentage)
                {
                    adaptation.PlayerSelectedAnswer(trial.firstTarget.RichText, true, 1, targets, distractors, 1);
                    adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
                }
                else
                {
                    // A wrong answer always picks the first distractor.
                    adaptation.PlayerSelectedAnswer(distractors[0], false, 1, targets, distractors, 1);
                    adaptation.TrialFinished(TrialResult.Wrong, 1);
                }
                
                tr++;
            }

            // Every round ends as passed, whatever the answers were.
            adaptation.EndAdaptation(null, LevelResult.Passed);

            Debug.Log(i + " " + pickedLevel.FullName + " " + anss.ListToString());
            
        }

        Debug.Log(all.ListToString());
        
    }
}
