/*
 * Builds a per-level log of trials and saves it with the current player's logs. StartLog must run
 * first, because every other member reads miniLog. Each trial then runs StartTrial, any number of
 * PlayerSelectedAnswer calls, and TrialFinished, which moves the finished trial into
 * miniLog.trials. EndLevel stamps the level time and saves the log, and the two summary methods
 * read the trials collected so far.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.game.Logging
{
	public class MiniLog
	{
		private ProtoMiniLog miniLog;

		/// <summary>
		/// Set by StartTrial and cleared by TrialFinished, so it is null between trials and events
		/// recorded then are dropped.
		/// </summary>
		private ProtoMiniLogTrial currentMiniLogTrial;

		private List<MiniLogEvent> trialEvents = new List<MiniLogEvent>();

		public virtual void TrialFinished(TrialResult result, TimeSpan trialTime, TimeSpan trialSelectableTime, TimeSpan pauseTime)
		{
			RecordEvent(MiniLogEventType.TrialEnded);
			// A trial that never started is not added, but the current trial is still reset below.
			if (currentMiniLogTrial != null)
			{
				currentMiniLogTrial.trialTime = (float)trialTime.TotalSeconds;
				currentMiniLogTrial.trialSelectableTime = (float)trialSelectableTime.TotalSeconds;
				currentMiniLogTrial.pauseTime = (float)pauseTime.TotalSeconds;
				miniLog.trials.Add(currentMiniLogTrial);
			}
			currentMiniLogTrial = null;
		}

		public virtual void PlayerSelectedAnswer(string item, TrialResult trialResult, TrialResult trialResultBefore)
		{
			// Once an earlier selection in this trial left the result Wrong, later selections are
			// not logged.
			if (trialResultBefore != TrialResult.Wrong)
			{
				if (currentMiniLogTrial == null)
				{
					throw new Exception("No trial being logged!");
				}
				// Overwritten on each logged selection, so it ends true only if the latest logged
				// result is CorrectOnFirst.
				currentMiniLogTrial.answerWasCorrect = trialResult == TrialResult.CorrectOnFirst;
				// Distinct answers build up one string, e.g. "a" then "b" gives "a|b"; an item
				// equal to the whole stored text is not appended.
				if (currentMiniLogTrial.answer == null)
				{
					currentMiniLogTrial.answer = item;
				}
				else if (currentMiniLogTrial.answer != item)
				{
					currentMiniLogTrial.answer += "|" + item;
				}
				RecordEvent(MiniLogEventType.AnswerSelected);
			}
		}

		/// <summary>
		/// Joins the logging names of target items only, separated by "|"; with no targets it
		/// stores an empty string. It needs a trial started by StartTrial.
		/// </summary>
		public virtual void LogTrialItems(IList<TrialItem> trialItems)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < trialItems.Count; i++)
			{
				TrialItem trialItem = trialItems[i];
				if (trialItem.isTarget)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append("|");
					}
					stringBuilder.Append(trialItem.loggingName);
				}
			}
			currentMiniLogTrial.target = stringBuilder.ToString();
		}

		public virtual void StartLog(GameLevel level, long startTimeStampUnix)
		{
			miniLog = new ProtoMiniLog();
			miniLog.startDate = startTimeStampUnix;
			miniLog.levelName = level.FullName;
		}

		public virtual void StartTrial(Trial trial, List<TrialItem> trialItems)
		{
			currentMiniLogTrial = new ProtoMiniLogTrial();
			trialEvents.Clear();
			RecordEvent(MiniLogEventType.TrialStarted);
			LogTrialItems(trialItems);
		}

		public virtual void EndLevel()
		{
			miniLog.levelTime = (float)ModuleTime.instance.elapsedModuleTime.TotalSeconds;
			PlayerHandler.CurrentPlayer.MiniLogs.SaveMiniLog(miniLog, true);
		}

		internal float GetLevelTrialTime()
		{
			return miniLog.GetTotalTrialTime();
		}

		internal float GetMedianAnswerTime()
		{
			List<ProtoMiniLogTrial> trials = miniLog.trials;
			if (trials.Count == 0)
			{
				return 0f;
			}
			// Sorts a copy so miniLog.trials keeps its order, then takes index Count/2: for times
			// 1, 2, 3, 4 it returns 3, the upper of the two middle values. With no trials it
			// returns 0.
			List<ProtoMiniLogTrial> list = new List<ProtoMiniLogTrial>(trials);
			list.Sort((ProtoMiniLogTrial a, ProtoMiniLogTrial b) => {
				if (a.trialSelectableTime < b.trialSelectableTime)
				{
					return -1;
				}
				if (a.trialSelectableTime > b.trialSelectableTime)
				{
					return 1;
				}
				return 0;
			});
			return list[list.Count / 2].trialSelectableTime;
		}

		private void RecordEvent(MiniLogEventType type)
		{
			if (currentMiniLogTrial != null)
			{
				trialEvents.Add(new MiniLogEvent(type));
			}
		}

		public ProtoMiniLog GetMiniLog()
		{
			return miniLog;
		}

		private class MiniLogEvent
		{
			public float timeStamp;

			public MiniLogEventType type;

			public MiniLogEvent(MiniLogEventType type)
			{
				timeStamp = Time.realtimeSinceStartup;
				this.type = type;
			}
		}

		private enum MiniLogEventType
		{
			TrialStarted,
			AnswerSelected,
			TrialEnded,
			PauseStarted,
			PauseEnded
		}
	}
}
