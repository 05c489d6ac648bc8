/*
 * Raises a levelTime alert when player data processing ends, if the player's total level time is
 * above zero but under one hour. The per-trial and per-log hooks do nothing and return false.
 */
using QuateVia.Protobuf.Logging;
using QuateVia.player.stats;
using System;

namespace QuateVia.player.alerts
{
    public class LevelTimeAlertProcessor : IProcessPlayerData
    {
        public const string alertName = "levelTime";

        public void OnPlayerDataProcessBegin(Player player)
        {
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // totalLevelTime is read as milliseconds; e.g. 180000 becomes 3 minutes.
            TimeSpan span = TimeSpan.FromMilliseconds(player.progressOverview.totalLevelTime);
            // Zero time gives no alert, and so does an hour or more; in those cases any levelTime
            // alert already set is left as it is.
            if (span.TotalMinutes > 0 && span.TotalHours < 1)
            {
                DetailedAlert alert = new DetailedAlert();
                alert.AdditionalInfo = global::PlayerManagerElement.GetPlayTimeString(player.progressOverview.totalLevelTime);
                alert.AlertLevel = PlayerAlertLevel.LowAlert;
                // Under five minutes the level rises from Low to Medium, so 3 minutes gives Medium
                // and 30 minutes stays Low.
                if (span.TotalMinutes < 5)
                {
                    alert.AlertLevel = PlayerAlertLevel.MediumAlert;
                }
                player.Alerts.SetAlert(alertName, alert);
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
