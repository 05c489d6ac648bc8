using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using QuateVia.player.alerts;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Gives alerts, progress and stat rows for a player, built from processed logs.
    /// </summary>
    public interface IPlayerStatsProvider : IProcessPlayerData
    {
        /// <summary>
        /// detailedAlertLevel is set along with the returned level.
        /// </summary>
        PlayerAlertLevel GetPlayerAlertLevel(Player player, out int detailedAlertLevel);
        bool SupportsAlerts();
        int GetPlayerAlertsCount(Player player);
        bool SupportsPlayerMainProgress();
        float GetPlayerMainProgress(Player player);
        string GetPlayerMainProgressText(Player player);

        List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player);
        List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player);

        /// <summary>
        /// forceUpdate asks for an update even when none would otherwise be needed;
        /// finishedCallback gets a bool when done.
        /// </summary>
        void UpdatePlayerStatsIfRequired(Player player, BoolDelegate finishedCallback, bool forceUpdate);
        bool showCorrectPercentageSorting { get; set; }
    }

    /// <summary>
    /// Called in order: Begin, then for each log its trials, the log and its end, then End once per
    /// player.
    /// </summary>
    public interface IProcessPlayerData
    {
        /// <summary>
        /// Must be called before process data processing begins!
        /// </summary>
        void OnPlayerDataProcessBegin(Player player);
        
        /// <summary>
        /// Called per trial of a log.
        /// </summary>
        bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log);
        /// <summary>
        /// Provides each log one at a time.
        /// </summary>
        /// <returns>true to request recalculation</returns>
        bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log);

        /// <summary>
        /// Called once a log's processing is over.
        /// </summary>
        bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log);

        /// <summary>
        /// Call after each player has been processed!
        /// </summary>
        void OnPlayerDataProcessEnd(Player player);
    }
}
