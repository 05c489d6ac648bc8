/*
 * At the end of player data processing, sets a "lastPlayed" alert once the last play is more than
 * seven days old; the per-trial and per-log hooks do nothing and return false.
 */
using System;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts
{
	public class LastPlayedAlertProcessor : IProcessPlayerData
	{
		public const string alertName = "lastPlayed";

		public void OnPlayerDataProcessBegin(Player player)
		{
		}

		public void OnPlayerDataProcessEnd(Player player)
		{
			// Timestamps in year 2000 or earlier are skipped, so no alert is raised from them.
			if (player.progressOverview.lastPlayedTimeStamp.Year <= 2000)
			{
				return;
			}
			TimeSpan timeSpan = DateTime.UtcNow - player.progressOverview.lastPlayedTimeStamp.ToUniversalTime();
			if (timeSpan.TotalDays > 7.0)
			{
				DetailedAlert detailedAlert = new DetailedAlert();
				// Rounded day count, e.g. 10.6 days gives "11" at LowAlert; over 14 days it
				// becomes MediumAlert.
				detailedAlert.AdditionalInfo = ((int)Math.Round(timeSpan.TotalDays)).ToString();
				detailedAlert.AlertLevel = PlayerAlertLevel.LowAlert;
				if (timeSpan.TotalDays > 14.0)
				{
					detailedAlert.AlertLevel = PlayerAlertLevel.MediumAlert;
				}
				player.Alerts.SetAlert("lastPlayed", detailedAlert);
			}
		}

		public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
		{
			return false;
		}

		public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
		{
			return false;
		}

		public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
		{
			return false;
		}
	}
}
