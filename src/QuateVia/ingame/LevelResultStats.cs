/*
 * Holds the outcome of one level: pass state, answer counts, reward coins, feedback entries, click
 * and timing stats and a log, with a lookup for feedback by ID.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.Protobuf.Logging;

namespace QuateVia.ingame
{
	public class LevelResultStats
	{
		public bool levelPassed;
		public int answersCorrect;
		public int answersWrong;
		public string failReason;
		public int rewardCoins;
		public List<LevelFeedback> feedback = new List<LevelFeedback>();
		internal int speedClickedCount; // how many times the player clicked too fast
		internal float medianAnswerTime;
		public ProtoMiniLog log;
		/// <summary>
		/// Linear scan; true as soon as any entry's id matches.
		/// </summary>
		internal bool HasFeedback(LevelFeedback.LevelFeedbackID type)
		{
			foreach (var feedback in feedback)
			{
				if (feedback.id == type)
				{
					return true;
				}
			}
			return false;
		}
	}
}
