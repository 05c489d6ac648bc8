/*
 * Feeds a player's stored mini logs, and the trials inside each, to registered listeners in two
 * passes. Backwards listeners walk logs and trials from last to first, then forwards listeners
 * walk them from first to last. Each pass sends begin callbacks, then for each log a start
 * callback, trial callbacks and an end callback, then end callbacks. A listener that returns false
 * stops getting that kind of callback, and the done-flag fields are shared by both passes. After
 * both passes the player's alerts are serialized into the progress overview.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Player mini log data processor for player stats
    /// </summary>
    public class PlayerDataProcessor
    {
        /// <summary>
        /// Done flags are indexed by listener position in the current pass's list and are cleared
        /// at the start of each pass.
        /// </summary>
        private bool[] trialListenersDone;
        private bool[] LogListenersDone;
        private bool[] LogEndedListenersDone;
        private List<IProcessPlayerData> listenersBackWards = new List<IProcessPlayerData>();
        private List<IProcessPlayerData> listenersForwards = new List<IProcessPlayerData>();

		/// <summary>
		/// A listener may sit in only one of the two lists, and a duplicate is logged and ignored.
		/// </summary>
		public void AddListener(IProcessPlayerData listener, bool backwards = true) {
            if (listenersBackWards.Contains(listener) || listenersForwards.Contains(listener))
            {
                Debug.LogWarning("Trying to add already existing data processing listener: " + listener.GetType());
                return;
            }

			if (backwards)
			{
				listenersBackWards.Add(listener);
			}
			else
			{
				listenersForwards.Add(listener);
			}
		}

        public void RemoveListener(IProcessPlayerData listener) {
            listenersBackWards.Remove(listener);
            listenersForwards.Remove(listener);
        }

        /// <summary> Pass all logs from the player to the registered listeners. </summary>
        public void ProcessPlayerData(Player player)
        {
            // An exception from any listener is logged, not rethrown, and skips the rest of the
            // work, including the forwards pass and the alerts serialization.
            try
            {
                ProcessDataForListeners(player, listenersBackWards, true);
                ProcessDataForListeners(player, listenersForwards, false);

                player.Alerts.SerializeTo(player.progressOverview);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to run player data processors!");
                Debug.LogException(e);
            }
        }

        private void ProcessDataForListeners(Player player, List<IProcessPlayerData> listeners, bool backwards) {
            // An empty list skips the pass entirely, so its begin and end callbacks never fire and
            // the overview is not loaded.
            if (listeners.Count <= 0) {
                return;
            }
            List<QuateVia.Protobuf.Logging.ProtoMiniLog> minilogs = player.MiniLogs.miniLogs;

			if (minilogs != null)
			{
				ErrorLog.LogWithoutConsole("Started processing player data for " + player.playerID + ", " + minilogs.Count + " logs..");
			}
			// The overview is loaded before any begin callback runs.
			if (player.progressOverview == null) {
                player.LoadLocalProgressOverview(true);
			}

            for (int i = 0; i < listeners.Count; i++) {
                listeners[i].OnPlayerDataProcessBegin(player);
            }
            // Each counter starts at the listener count and drops by one whenever a listener opts
            // out of that kind of callback.
            int activeListenersCount = listeners.Count;
            int activeLogListenersCount = listeners.Count;
            int activeLogEndedListenersCount = listeners.Count;
            // The arrays are reused and only grow. For example, a pass with 3 listeners allocates
            // length 3, and a later pass with 2 clears all 3 entries but reads only the first 2.
            InitializeListenersDone(ref trialListenersDone, activeListenersCount);
            InitializeListenersDone(ref LogListenersDone, activeLogListenersCount);
            InitializeListenersDone(ref LogEndedListenersDone, activeLogEndedListenersCount);
            if (minilogs != null)
            {
                if (backwards) {
                    for (int i = minilogs.Count - 1; i >= 0; i--) {
                        QuateVia.Protobuf.Logging.ProtoMiniLog minilog = minilogs[i];
						activeLogListenersCount = ProcessLog(player, listeners, activeLogListenersCount, minilog, false, LogListenersDone);
						// This runs after this log's start callbacks, so a break here gives this
						// log no trial or end callbacks. The log-end count is not part of the
						// test, so end-only listeners cannot keep the loop running.
						if (activeListenersCount <= 0 && activeLogListenersCount <= 0)
                        {
                            break;
                        }
                        for (int j = minilog.trials.Count - 1; j >= 0; j--) {
							activeListenersCount = ProcessTrial(player, listeners, activeListenersCount, minilog, minilog.trials[j]);
							// Only the trial loop breaks, so the remaining logs still get their
							// start and end callbacks.
							if (activeListenersCount <= 0)
                            {
                                break;
                            }
						}
						// End callbacks still fire when the trial loop stopped early.
						activeLogEndedListenersCount = ProcessLog(player, listeners, activeLogEndedListenersCount, minilog, true, LogEndedListenersDone);
					}
                } else {
                    for (int i = 0; i < minilogs.Count; i++) {
                        QuateVia.Protobuf.Logging.ProtoMiniLog minilog = minilogs[i];
                        activeLogListenersCount = ProcessLog(player, listeners, activeLogListenersCount, minilog, false, LogListenersDone);
						if (activeListenersCount <= 0 && activeLogListenersCount <= 0)
						{
							break;
						}
						for (int j = 0; j < minilog.trials.Count; j++) {
							activeListenersCount = ProcessTrial(player, listeners, activeListenersCount, minilog, minilog.trials[j]);
							if (activeListenersCount <= 0)
							{
								break;
							}
						}
						activeLogEndedListenersCount = ProcessLog(player, listeners, activeLogEndedListenersCount, minilog, true, LogEndedListenersDone);
					}
                }
            }
            // Every listener gets its end callback, even one that opted out of all other
            // callbacks.
            for (int i = 0; i < listeners.Count; i++) {
                listeners[i].OnPlayerDataProcessEnd(player);
            }
        }

        private static void InitializeListenersDone(ref bool[] listenersDone, int count) {
            if (listenersDone == null || listenersDone.Length < count) {
                listenersDone = new bool[count];
            }
            for (int i = 0; i < listenersDone.Length; i++) {
                listenersDone[i] = false;
            }
        }

        /// <summary>
        /// The last parameter hides the field of the same name, so the caller chooses which flag
        /// array is updated. The ended flag selects the end callback instead of the start callback.
        /// </summary>
        private int ProcessLog(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, QuateVia.Protobuf.Logging.ProtoMiniLog log, bool ended, bool[] LogListenersDone) {
            for (int j = 0; j < listeners.Count; j++) {
                if (!LogListenersDone[j])
                {
					bool wantsMore;
					if (ended)
					{
						wantsMore = listeners[j].OnPlayerDataEndProcessLog(player, log);
					}
					else
					{
						wantsMore = listeners[j].OnPlayerDataProcessLog(player, log);
					}
					
                    if (!wantsMore) {
                        LogListenersDone[j] = true;
                        activeListenersCount--;
                    }
                }
            }
            return activeListenersCount;
        }

        /// <summary>
        /// Unlike ProcessLog, this reads the trial flag field directly.
        /// </summary>
        private int ProcessTrial(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, QuateVia.Protobuf.Logging.ProtoMiniLog log, QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial) {
            for (int j = 0; j < listeners.Count; j++) {
                if (!trialListenersDone[j]) {
                    bool wantsMore = listeners[j].OnPlayerDataProcessTrial(player, trial, log);
                    if (!wantsMore) {
                        trialListenersDone[j] = true;
                        activeListenersCount--;
                    }
                }
            }
            return activeListenersCount;
        }
    }
}
