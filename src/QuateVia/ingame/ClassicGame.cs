/*
 * Runs a trial game that builds each trial as a single row of items. When a trial holds an item
 * whose text is skipTrial, the trial becomes an empty practice trial with a skip button.
 * GetLevelForTesting picks a level by the launch game ID. Start plays instructions only when no
 * background scene is set. SkipTrial hides the button and ends the trial as skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia;
using QuateVia.ingame;

namespace QuateVia.ingame { 
	public class ClassicGame : BaseTrialGame {
		GameObject skipButton;

		public override GameLevel GetLevelForTesting() {
			GameLevel level = null;
			
				
			// Any other ID gets a fresh level that uses the default sound folder instead of a
			// stored level.
			switch(LaunchConfig.Instance.gameID){
				case GameID.LETTERPROCESSING:
				level = GameLevels.Instance.GetLevel("Séquence 1:Niveau 1", true);
				
				break;
			
				case GameID.STRICTREADING:
				level = GameLevels.Instance.GetLevel("ReadAll:Assosiaatiotehtävä", true);
				break;
				case GameID.PRACTICE:
				level = GameLevels.Instance.GetLevel("Practice:GraphoGame", true);
				break;
				default:
				level = new GameLevel("ClassicGame");
				level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
				break;
				
			}
			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start(){
			base.Start();
			if(backgroundScenes == BackgroundScene.None){ 
						UseTemplateBackground();
				PlayLevelInstructionsAndStartTrial(0.2f);
			}
		}


		// Generates a new trial into activeTrial
		protected internal override List<TrialItem> GenerateTrial(){
			PositioningItemFactory singleRowFactory = (trialItemFactory as PositioningItemFactory);
			bool killTrial =false;
			foreach(TrialItem item in activeTrial.Items){
				// The match ignores case. Clearing the items empties the list that is returned
				// below.
				if(item.RichText.Equals("skipTrial",System.StringComparison.OrdinalIgnoreCase)){
					item.SetItemSound(null);
					activeTrial.Items.Clear();
					killTrial = true;
					break;
				}
			}
			if(killTrial){
				activeTrial.practiceTrial = true;
				activeTrial.RemoveSoundInstructions();
				if(skipButton == null){
					// The button is loaded and instantiated once, and later skip trials only
					// reactivate the same instance.
					skipButton = (GameObject)Resources.Load( "SkipButton uGUI",typeof(GameObject));
					skipButton = GameObject.Instantiate (skipButton);
				}
				else{
					skipButton.SetActive(true);
				}
			}
			else{
				SetTrialInstruction();
				singleRowFactory.GenerateLineTrial (activeTrial, 0, itemBehaviour.ItemClicked);
				PlayTrialInstruction();
			}	
			return activeTrial.Items;
		}
		 internal override void SkipTrial(){
			skipButton.SetActive(false);
			trialResult = TrialResult.Skipped;
			trialBehaviour.EndTrial ();
		}
	}
}
