/*
 * Supplies neutral default answers for the player manager stats interface and for the player data
 * processing hooks, so subclasses override only what they track. Alerts come from the player's
 * stored alert set, main progress is reported as unsupported, and the processing hooks do nothing.
 * UpdatePlayerStatsIfRequired compares the stored stats version with CurrentStatsVersion. When the
 * stored one is lower or a refresh is forced, it reloads game state from the server, reprocesses
 * the player on the main thread and reports through the callback. SortAlertRows gives subclasses
 * one shared ordering for alert rows.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.player.alerts;
using System;
using QuateVia.Protobuf.Logging;
using QuateVia.game;
using Protobuf = QuateVia.Protobuf;
using QuateVia.adaptation;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Base class for a player stats provider. Define how different statistics
    /// should be calculated and displayed in the Player Manager.
    /// This contains default behaviour never influencing anything.
    /// </summary>
    public abstract class DefaultPlayerStatsProvider : IPlayerStatsProvider, IProcessPlayerData
    {
        public bool showCorrectPercentageSorting { get; set; }

        /// <summary>
        /// Version the stored stats must reach to count as current; at 0, any stored version of 0
        /// or more counts as current, so no reload happens unless forced.
        /// </summary>
        protected virtual int CurrentStatsVersion { get { return 0; } }

        /// <summary>
        /// Reports the level of the highest-level alert and its detailed level; with no alert it
        /// returns NoAlert and a detailed level of 0. The alert text returned by the lookup is
        /// discarded.
        /// </summary>
        public virtual PlayerAlertLevel GetPlayerAlertLevel(Player player, out int detailedAlertLevel)
        {
            string text;
            Alert alert = player.Alerts.GetHighestLevelAlert(out text);
            if(alert != null)
            {
                detailedAlertLevel = alert.GetDetailedAlertLevel();
                return alert.AlertLevel;
            }
            detailedAlertLevel = 0;
            return PlayerAlertLevel.NoAlert;
        }

        public virtual int GetPlayerAlertsCount(Player player)
        {
            return player.Alerts.AlertCount;
        }

        public virtual bool SupportsAlerts()
        {
            return true;
        }

        public virtual bool SupportsPlayerMainProgress()
        {
            return false;
        }

        public virtual float GetPlayerMainProgress(Player player)
        {
            return 0f;
        }

        public virtual string GetPlayerMainProgressText(Player player)
        {
            return null;
        }

        public abstract List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player);

        public abstract List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player);

        public virtual void OnPlayerDataProcessBegin(Player player)
        {
        }

        public virtual bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            return true;
        }

        public virtual void OnPlayerDataProcessEnd(Player player)
        {
        }

        public virtual bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public virtual bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public virtual void UpdatePlayerStatsIfRequired(Player player, BoolDelegate finishedCallback, bool forceUpdate = false)
        {
            // Example: a stored version of 3 against a CurrentStatsVersion of 5 falls through to a
            // server reload, while a stored 5 calls the callback synchronously with true.
            if(!forceUpdate && player.progressOverview.PlayerStatsVersion >= this.CurrentStatsVersion)
            {
                finishedCallback(true);
                return;
            }
            // Both branches of the load callback go through Loom's main-thread queue, so
            // processing and finishedCallback are never run directly inside the load callback.
            PlayerHandler.LoadGameStateFromServer(player, null, (bool success) =>
            {
                if(success)
                {
                    Loom.QueueOnMainThread(delegate() {
                        StartDataProcessing(player, finishedCallback);
                    });
                }
                else
                {
                    Loom.QueueOnMainThread(delegate() {
                        finishedCallback(false);
                    });
                }
            });
        }

        /// <summary>
        /// The steps run in order: the player's data is processed first, then the progress times
        /// are updated and the change is announced with the new values, and only then is the caller
        /// told of success.
        /// </summary>
        private void StartDataProcessing(Player player, BoolDelegate finishedCallback)
        {
            GameSettings.PlayerDataProcessor.ProcessPlayerData(player);
            player.UpdateProgressOverviewTimes();
            player.ProgressChanged(DataChangeImportance.Normal);
            finishedCallback(true);
        }

        /// <summary>
        /// Sorts in place with the highest alertLevel first, then the highest alertLevelDetailed,
        /// then the newest timestamp first when both levels tie; each key is compared in descending
        /// order by negating CompareTo.
        /// </summary>
        protected static void SortAlertRows(List<PlayerManagerExpandedElement.AlertRow> alertRows)
        {
            alertRows.Sort((a, b) => {
                if(a.alertLevel == b.alertLevel)
                {
                    if(a.alertLevelDetailed == b.alertLevelDetailed)
                    {
                        return -a.timestamp.CompareTo(b.timestamp);
                    }
                    return -a.alertLevelDetailed.CompareTo(b.alertLevelDetailed);
                }
                return -a.alertLevel.CompareTo(b.alertLevel);
            });
        }
    }
}
