using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.ingame
{
    public class SelectionDemo : BaseTrialGame
    {
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level =  new GameLevel("SelectionDemo");
            level.settings.trialSettings.soundFolder = game.GameSettings.defaultSoundFolder;
            // This is a single content line for the test level, using the default sound folder.
            level.AddContentRawData("top[mop] | map");
            return level;
        }

        protected override void Start()
        {
            base.Start();
            // Starts the level instructions and then the trial after a 0.2 s delay, as
            // MinimalPairDemo does.
            PlayLevelInstructionsAndStartTrial(.2f);
        }

        /// <summary>
        /// Lays the trial's items out in a row through the factory, like the other selection
        /// modules, and plays the trial instruction.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked);
            PlayTrialInstruction();
            return activeTrial.Items;
        }
    }
}
