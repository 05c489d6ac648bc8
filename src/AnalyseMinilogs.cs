/*
 * Two player-data jobs run from Update and skip any frame while the game server is processing.
 * Analyse queues research player IDs. Update then loads or creates each local player, sends new or
 * over-two-day-old profiles to the server in batches, and loads game state one player per frame
 * for those whose server data differs. RunLogs gathers all local player IDs and resets the shared
 * word-alert stats. Update then analyses one player per frame and writes per-key histograms once
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.player;
using QuateVia.player.alerts;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

public class AnalyseMinilogs : MonoBehaviour
{
	public Text label;
	public Text label2;
	private Queue<long> PlayerIDsToUpdate = new Queue<long>();
	private List<Player> players = new List<Player>();
	private Queue<Player> playersToUpdate = new Queue<Player>();

	public void Update()
	{
		if (GameServer.Instance.IsProcessing)
		{
			return;
		}
		if (PlayerIDsToUpdate.Count > 0)
		{
			var cutOff = DateTime.UtcNow - new TimeSpan(2, 0, 0, 0);
			List<Player> batch = new List<Player>();
			while (PlayerIDsToUpdate.Count > 0)
			{
				var playerID = PlayerIDsToUpdate.Dequeue();
				var player = PlayerHandler.LoadPlayer(playerID);
				var isNewPlayer = player == null;
				if (isNewPlayer)
				{
					player = new Player(playerID);
					PlayerHandler.SavePlayerToDisk(player);
				}
				if (isNewPlayer || player.ProfileLoadedFromServerTimeStamp <= cutOff)
				{
					batch.Add(player);
					// More than 40 means a batch holds 41 players; the break leaves the remaining
					// IDs queued for the next frames.
					if (batch.Count > 40)
					{
						label.text = "profiles left: " + PlayerIDsToUpdate.Count;
						break;
					}
				}
				else
				{
					// Equal timestamps mean the local copy is current. A real server timestamp
					// means a download is needed.
					if (player.CurrentKnownServerDataTimeStamp == player.LoadedServerDataTimeStamp)
						players.Add(player);
					else if (!player.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess())
						playersToUpdate.Enqueue(player);
					else Debug.Log("No data on server for player");
				}
			}

			UpdatePlayerData(batch);
		} else if (playersToUpdate.Count > 0)
		{
			label.text = "players left: " + playersToUpdate.Count;
			var player = playersToUpdate.Dequeue();
			Debug.Log("Updating player data " + player.playerID);
			// The callback only logs, and the player is added to players without waiting for the
			// load.
			PlayerHandler.LoadGameStateFromServer(player, null, (res) => {
				Debug.Log("Loaded player data from server" + player.playerID);
			});
			players.Add(player);
		}
		
		if (playerIDsToAnalyse != null)
		{
			if (playerIDsToAnalyse.Count > 0)
			{
				label2.text = "players left: " + playerIDsToAnalyse.Count;
				// Taking the last entry lets RemoveAt work without shifting the list.
				var id = playerIDsToAnalyse[playerIDsToAnalyse.Count-1];
				playerIDsToAnalyse.RemoveAt(playerIDsToAnalyse.Count - 1);
				var player = PlayerHandler.LoadPlayer(id);
				if (player != null)
				{
					player.LoadLocalProgressOverview(true);
					// Only players with total level time above 1200 are analysed.
					if (player.progressOverview.totalLevelTime > 20 * 60)
					{
						QuateVia.game.GameSettings.PlayerStatsProvider.UpdatePlayerStatsIfRequired(player,
							success => { if (success) Debug.Log("Analysed "+id); }, true);
					}
				}
			}
			if (playerIDsToAnalyse.Count == 0)
			{
				label2.text = "writing";
				foreach (var item in BaseWordAlertProcessor.stats)
				{
					var lines = new List<int>();
					for (int i = 0; i <= 100; i++) lines.Add(0);
					Debug.Log(item.Key);
					foreach (var stat in item.Value)
					{
						// Values from 0 to 1 map to buckets 0 to 100, so 0.374 counts in bucket
						// 37.
						var percentile = (int) (stat.Value * 100);
						lines[percentile]++;
					}

					var stream = new System.IO.StreamWriter(File.Create("c:/temp/"+item.Key+".txt"));
					using (stream)
					{
						for (int i = 0; i <= 100; i++)
						{
							stream.WriteLine(i + "," + lines[i]);
						}
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Stays null until RunLogs, which keeps the analysis branch off.
	/// </summary>
	IList<long> playerIDsToAnalyse;

	public void Analyse()
	{
		Application.runInBackground = true;
		GameServer.Instance.getPlayerIDsResearch((result, ids, fetchedUserOwnPlayersOnly) =>
		{
			if (result == GraphoStatusCode.OK)
			{
				Debug.Log("Got ids: "+ids.Count);
				foreach (var id in ids)
				{
					PlayerIDsToUpdate.Enqueue(id);
				}
			}
			else 
			{
				Debug.Log("Error loading playerids");
			}
		}, null);
	}

	private void UpdatePlayerData(List<Player> playerBatch)
	{
		GameServer.Instance.UpdatePlayerProfiles(playerBatch,
			(result, players) =>
			{
				foreach (var player in players)
				{
					// Players with no server data are not queued for download.
					if (player.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess()) continue;
					playersToUpdate.Enqueue(player);
				}
			});
		playerBatch.Clear();
	}
	
	public void RunLogs()
	{
		Application.runInBackground = true;
		// Filtering to errors silences the per-player Debug.Log calls during the run.
		Debug.unityLogger.filterLogType = LogType.Error;
		playerIDsToAnalyse = PlayerHandler.GetAllPlayerIDs(false);
		BaseWordAlertProcessor.stats = new Dictionary<string, Dictionary<long, float>>();
	}
}
