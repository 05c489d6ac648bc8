using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
	/// <summary>
	/// Phonology test is a task module where the child is presented with a model sound and four picture buttons. Two of which had a name starting with the model sound. Child chooses these 2 similar sounding buttons (target buttons).
	/// </summary>
	public class PhonologyTestLarge : PhonologyTest
	{
	

		public override GameLevel GetLevelForTesting()
		{
			// Test level with a bare "model" line and four items per trial.
			var aLevel = new GameLevel("PhonologyTestLarge");
			aLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			aLevel.contentRawData.Add("group:");
			// The model line has no sound attribute here.
			aLevel.contentRawData.Add("model");
			aLevel.contentRawData.Add("n sound=\"n\"");
			aLevel.contentRawData.Add("n sound=\"n\"");
			aLevel.contentRawData.Add("k sound=\"k\" target=\"true\"\n");
			aLevel.contentRawData.Add("n sound=\"n\"");
			aLevel.contentRawData.Add("group:");
			aLevel.contentRawData.Add("model");
			aLevel.contentRawData.Add("a sound=\"a\"");
			aLevel.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
			aLevel.contentRawData.Add("a sound=\"a\"");
			aLevel.contentRawData.Add("a sound=\"a\"");
			ApplyFeedbackTestSettings(aLevel);

			return aLevel;
		}
			
	}
}
