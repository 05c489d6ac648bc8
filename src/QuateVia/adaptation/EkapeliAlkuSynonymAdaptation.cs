/*
 * Builds synonym trials from content lines, each of which lists comma-separated synonyms.
 * SetupAdaptation fixes the trial count, using 5 when the setting is outside 1 to 10, and reads
 * the player's letter case. SetContent must run after it: it shuffles the lines and caps the count
 * at the number of lines. Every trial then holds the items from the same first lines, with each
 * line's synonyms shuffled anew.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.Analysis;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation
{
	public class EkapeliAlkuSynonymAdaptation : AdaptationBase
	{
		public ItemCase letterCaseSetting;
		private Trial trial;
		private IList<string> content;
		private int initialTrialCount = 0;
		private int trialsLeft = -1;

		public EkapeliAlkuSynonymAdaptation()
		{

		}

		/// <summary>
		/// Example: with a count of 3, each trial holds all synonyms of the first three shuffled
		/// lines; the display text gets "·" syllable marks when the player has them on, then the
		/// letter case is applied.
		/// </summary>
		public override Trial GetNextTrialInternal()
		{
			trial = new Trial();

			for( int i = 0;i < this.initialTrialCount;i++)
			{
				string[] synonyms = this.content[i].Split(new char[] {','});
				synonyms.Shuffle();

				foreach( string synonym in synonyms)
				{
					string text = synonym.Trim();

					var item = new TrialItem(text, HandleCase(this.AddSyllableMarkings(text), letterCaseSetting), null);
					trial.AddItem(item);
				}
			}

			return trial;
		}

		string AddSyllableMarkings( string v)
		{			
			if( PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())
				return Hyphenate.AddHyphensIgnoreTags( v, "·");
			return v;
		}

		public override int GetTrialsLeft(bool includePracticeTrials=true)
		{
			return trialsLeft;
		}

		public override void SetupAdaptation()
		{
			trialsLeft = levelSettings.adaptationSettings.trialCount;
			if (trialsLeft <= 0 || trialsLeft > 10)
			{
				// levelSettings.adaptationSettings.trialCount == 0 if value is missing from level description or is invalid (value range is 1-10)
				trialsLeft = 5;
			}
			
			this.letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
		}

		public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
		{
			
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			if (trialResult == TrialResult.Canceled)
				return;

			trialsLeft--;
		}

		public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{
		}

		public override void SetContent(IList<string> contentIn)
		{
			content = contentIn;
			content.Shuffle();

			// initialTrialCount keeps the starting number, because trialsLeft drops with each
			// finished trial while GetNextTrialInternal keeps using the same number of lines.
			trialsLeft = Math.Min( trialsLeft, content.Count);
			this.initialTrialCount = trialsLeft;
		}

		//we don't care about the difficulty
		public override bool IsTrialDifficultySupported()
		{
			return false;
		}
	}
}
