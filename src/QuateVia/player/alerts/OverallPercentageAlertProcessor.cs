/*
 * Turns the player's overall correct share into a correctPercentage alert when data processing
 * ends, graded by how far it falls below 75%. The per-trial and per-log hooks do nothing and
 * return false.
 */
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts
{
    public class OverallPercentageAlertProcessor : IProcessPlayerData
    {
        public const string correctPercentageAlert = "correctPercentage";

        public void OnPlayerDataProcessBegin(Player player)
        {
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            float percentage = player.progressOverview.totalCorrectPercentage;
            // The value is a fraction. Zero gives no alert, and so does 0.75 or more, which leaves
            // any earlier alert in place.
            if (percentage > 0 && percentage < 0.75)
            {
                DetailedAlert alert = new DetailedAlert();
                // Shown as a percent with one decimal, e.g. 0.6 becomes "60.0".
                alert.AdditionalInfo = string.Format("{0:0.0}", percentage * 100f);
                // Grades are: below 0.5 is High, 0.5 to under 0.66 is Medium, and 0.66 to under
                // 0.75 is Low; 0.6 gives Medium.
                if (percentage < 0.5)
                {
                    alert.AlertLevel = PlayerAlertLevel.HighAlert;
                }
                else if (percentage < 0.66)
                {
                    alert.AlertLevel = PlayerAlertLevel.MediumAlert;
                }
                else
                {
                    alert.AlertLevel = PlayerAlertLevel.LowAlert;
                }
                player.Alerts.SetAlert(correctPercentageAlert, alert);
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
