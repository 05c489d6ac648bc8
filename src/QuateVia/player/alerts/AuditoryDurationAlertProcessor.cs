/*
 * Raises a double-letter alert for a player from their recent word answers. The nested gatherer
 * counts answers that the Finnish word distractor generator treats as double-letter distractors of
 * the target, and keeps the last such answer for each target word. CreateAlert then reports the
 * mistake share, up to five sample words with their latest wrong answers, and a severity level.
 */
using QuateVia.adaptation.dimension;
using QuateVia.player.stats;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.player.alerts
{
	public class AuditoryDurationAlertProcessor : BaseWordAlertProcessor
	{
		public const string ALERT_DOUBLE_LETTER = "doubleLetter";

		public AuditoryDurationAlertProcessor()
		{
			data = new AuditoryDurationDataGathering();
			AlertName = ALERT_DOUBLE_LETTER;
		}

		protected override float MistakePercentageThreshold
		{
			get
			{
				return 0.08f;
			}
		}

		protected override void CreateAlert(Player player, float mistakePercentage)
		{
			AuditoryDurationDataGathering auditoryDurationDataGathering = (AuditoryDurationDataGathering)data;
			StringBuilder stringBuilder = new StringBuilder();
			// At most five mistakes are listed, each as the target word followed by its latest
			// wrong answer.
			int num = Mathf.Min(5, mistakes.Count);
			// The cast truncates: 0.237 gives "(23%)".
			stringBuilder.Append("(" + (int)(mistakePercentage * 100f) + "%)   ");
			for (int i = 0; i < num; i++)
			{
				string text = mistakes[i].Key;
				stringBuilder.Append(text);
				if (auditoryDurationDataGathering.latestMistake.ContainsKey(text))
				{
					stringBuilder.Append(DASH_ESCAPE);
					stringBuilder.Append(auditoryDurationDataGathering.latestMistake[text]);
				}
				if (i < num - 1)
				{
					stringBuilder.Append("   ");
				}
			}
			// Strips hyphens and middle dots from the words, then turns each DASH_ESCAPE back into
			// "-", so only the target-answer separators remain as hyphens.
			string additionalInfo = stringBuilder.ToString().Replace("-", string.Empty).Replace("·", string.Empty)
				.Replace(DASH_ESCAPE, "-");
			DetailedAlert detailedAlert = new DetailedAlert();
			detailedAlert.AdditionalInfo = additionalInfo;
			detailedAlert.AlertLevel = PlayerAlertLevel.LowAlert;
			// Above 0.15 is medium and 0.4 or more is high; e.g. 0.2 gives MediumAlert, and
			// anything lower stays LowAlert.
			if (mistakePercentage >= 0.4f)
			{
				detailedAlert.AlertLevel = PlayerAlertLevel.HighAlert;
			}
			else if (mistakePercentage > 0.15f)
			{
				detailedAlert.AlertLevel = PlayerAlertLevel.MediumAlert;
			}
			player.Alerts.SetAlert("doubleLetter", detailedAlert);
		}

		private static bool IsDoubleLetterMistake(string target, string answer)
		{
			return FinnishWordDistractorGenerator.isDoubleLetterDistractor(target, answer);
		}

		private class AuditoryDurationDataGathering : BaseWordAlertProcessor.DataGathering
		{
			public Dictionary<string, string> latestMistake = new Dictionary<string, string>();

			protected override int NumSamples
			{
				get
				{
					return 50;
				}
			}

			protected override bool IsProblematicAnswer(string target, string answer)
			{
				return AuditoryDurationAlertProcessor.IsDoubleLetterMistake(target, answer);
			}

			protected override void AddProblemWord(string target, string answer)
			{
				base.AddProblemWord(target, answer);
				// Keeps only the newest answer for each target, overwriting earlier ones.
				latestMistake[target] = answer;
			}

			internal override void Clear()
			{
				base.Clear();
				latestMistake.Clear();
			}
		}
	}
}
