/*
 * Chooses the next level by scanning level streams in order for the first level the current player
 * still needs, and switches to support levels when a level has been tried too often without a
 * pass. When nothing is left and GiveRandomLevelsAtEnd is set, it falls back to a random allowed
 * level. For a generic-module level, the supplied chooser picks the module, on several deep copies
 * when more than one level is wanted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.levels;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.levelchooser;
using QuateVia.player;
using QuateVia.utils;

namespace QuateVia.levelchooser
{
	public class SwissGermanLevelChooser : DefaultLevelChooser
	{
		const int DEFAULT_SKIP_AFTER_TRIES = 5;

		/// <summary>
		/// Filled on the first FindNextPlayLevels call; GetRandomLevel uses its count as the upper
		/// bound for stream indexes.
		/// </summary>
		IList<string> streamNames = null;
		private GameLevelStream currentStream;
		int startStreamIndex = 0;

		public bool GiveRandomLevelsAtEnd { get; set; }
		public bool ForceAllSupportLevels { get; set; }

		public SwissGermanLevelChooser() : base()
		{
		}

		public override bool CanSkipLevelsAfterTries()
		{
			return false;
		}

		public bool NeedToAlwaysHaveLevels()
		{
			return this.GiveRandomLevelsAtEnd;
		}

		/// <summary>
		/// Returns null when no level is found. Otherwise it returns one level, or preferredCount
		/// copies of a generic-module level when preferredCount is above 1.
		/// </summary>
		public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
		{
			List<GameLevel> result = new List<GameLevel>();
			GameLevels levels = GameLevels.Instance;

			if(streamNames == null)
			{
				streamNames = levels.GetStreamNamesList();
			}

			GameLevel selectedLevel = null;
			// go through streams until we find next level that needs to be played
			if( selectedLevel == null)
				selectedLevel = GetNextPlayLevel( levels);
			
			if( selectedLevel == null && GiveRandomLevelsAtEnd)
				selectedLevel = GetRandomLevel(levels, 0);

			if( selectedLevel == null)
			{
				// Without random mode, null is returned and nothing is logged.
				if( GiveRandomLevelsAtEnd)
					UnityEngine.Debug.LogError("Unable to get level to play!");
				return null;
			}

			if( selectedLevel.settings.moduleSettings.gameModule == IngameModule.Generic)
			{
				if(preferredCount > 1)
				{
					for( int i = 0;i < preferredCount;i++)
						result.Add( selectedLevel.DeepCopy());

					genericModuleChooser.ChooseGenericModules(result, null);
					return result;
				}
				else
				{
					genericModuleChooser.ChooseGenericModule(selectedLevel, null);	
				}
			}
			result.Add( selectedLevel);

			return result;
		}
			
		/// <summary>
		/// lookingSupportLevels is reset for each stream but kept between predicate calls within
		/// it, so whether a support level can be picked depends on the levels checked before it in
		/// that stream.
		/// </summary>
		protected override GameLevel GetNextPlayLevel(GameLevels levels)
		{
			List<GameLevelStream> streams = levels.GetStreamsReference();

			int index = startStreamIndex;
			GameLevel nextLevel = null;

			PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;

			do
			{
				GameLevelStream stream = streams[index];
				string lcStreamName = stream.streamName.ToLowerInvariant();
				// Names are compared in lower case, so any name containing pretest or assessment,
				// in any case, marks a test stream.
				bool isPretestOrAssessmentStream = lcStreamName.Contains("pretest") || lcStreamName.Contains( "assessment");

				UnityEngine.Debug.Log(" - looking in stream " + stream.streamName + " (is test stream: "+ isPretestOrAssessmentStream + "), index: " + index);

				bool lookingSupportLevels = false;
				nextLevel = levels.GetFirstApplicableLevelFromStream(stream, (GameLevel unit) =>
				{
					if (unit.settings == null || unit.settings.inactive)
						return false;

					// skip support levels unless we are actually looking for them
					if( !lookingSupportLevels && unit.settings.isSupportLevel)
					{
						UnityEngine.Debug.Log("<color=grey>  --- skipping over support level " + unit.FullName + "</color>");
						return false;
					}

					if( !IsLevelAllowed(unit.FullName))
						return false;

					bool isPassed = playedLevels.IsPassed(unit);
					int triesCount = playedLevels.GetTimesTried(unit.FullName);

					// tests, don't care about passing as much, unless the level spec. tells to
					if( isPretestOrAssessmentStream || unit.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL )
					{
						// In test streams and for assessment levels, a single try counts as a
						// pass.
						isPassed = triesCount > 0;
					}

					// Example: regular level A has 5 tries and no pass, and its
					// skipLevelAfterTries of 0 falls back to 5, so A is skipped and the support
					// search turns on. The following support level S1, unpassed and under its own
					// limit, is then returned.
					if( !isPassed)
					{
						int skipAt = unit.settings.passSettings.skipLevelAfterTries;
						if (skipAt <= 0)
						{
							// do not leave this 0/-1
							skipAt = DEFAULT_SKIP_AFTER_TRIES;
						}

						if( triesCount >= skipAt)
						{
							if( !lookingSupportLevels)
							{
								lookingSupportLevels = true;
								UnityEngine.Debug.Log("<color=orange>  -- level " + unit.FullName + " not passed after "+ triesCount +" tries, skipping and looking for support levels.</color>");
							}
							else
							{
								if( unit.settings.isSupportLevel)
									UnityEngine.Debug.Log("<color=orange>  -- support level " + unit.FullName + " not passed after "+ triesCount +" tries, looking for more support levels..</color>");
							}


							// if we have support levels, we can try to skip over this
							// but only if the tries is over threshold
							return false;
						}
					}
					else
					{
						UnityEngine.Debug.Log(" <color=lime>  -- level " + unit.FullName + " is passed!</color>");

						//only target support again if forced
						if(!this.ForceAllSupportLevels)
						{
							lookingSupportLevels = false;
						}
						else
						{
							// With ForceAllSupportLevels, passing a support level keeps the
							// support search on, while passing a regular level turns it off.
							lookingSupportLevels = unit.settings.isSupportLevel;
						}
					}

					return !isPassed;
				});

				if( nextLevel != null)
					break;

				index++;
			}while( index < streams.Count);

			if( nextLevel != null)
			{
				UnityEngine.Debug.Log("<color=yellow> -> Selected level " + nextLevel.FullName + "</color>");
				// The returned object is a DeepCopy of the stream's entry, not the entry itself.
				nextLevel = nextLevel.DeepCopy();

				return nextLevel;
			}

			// no more levels??
			return null;
		}

		/// <summary>
		/// Each attempt picks a random stream from fromStreamIndex up to the last stream name,
		/// shuffles a copy of it and takes the first active, allowed level; if any regular levels
		/// exist, only levels with LEVEL intention qualify. Exceptions are logged, and the level
		/// found so far, possibly null, is returned.
		/// </summary>
		GameLevel GetRandomLevel(GameLevels gameLevels, int fromStreamIndex)
		{
			GameLevel nextLevel = null;
			try
			{
				var hasRegularLevels = gameLevels.HasLevelsWithIntention( LevelIntention.LEVEL);

				// The first attempt always runs and limit-- then allows 100 more, so there are at
				// most 101 attempts.
				int limit = 100;

				List<GameLevelStream> streams = gameLevels.GetStreamsReference();
				do 
				{
					fromStreamIndex = UnityEngine.Mathf.Max(0, fromStreamIndex);
					int randStreamIndex = UnityEngine.Random.Range(fromStreamIndex, streamNames.Count);
					GameLevelStream stream = gameLevels.CopyStream( streams[ randStreamIndex], false);
					stream.streamLevels.Shuffle();

					nextLevel = gameLevels.GetFirstApplicableLevelFromStream(stream, (GameLevel unit) =>
					{
						if (unit.settings == null || unit.settings.inactive)
							return false;

						if( hasRegularLevels && unit.settings.analysisSettings.levelIntention != LevelIntention.LEVEL )
							return false;

						if( !IsLevelAllowed(unit.FullName))
							return false;

						return true;
					});	

				}while(limit-- > 0 && nextLevel == null);
			}
			catch(Exception e)
			{
				UnityEngine.Debug.LogWarning("Failed to get random level, starting from stream index " + fromStreamIndex);
				UnityEngine.Debug.LogException( e);
			}

			return nextLevel;
		}
	}
}
