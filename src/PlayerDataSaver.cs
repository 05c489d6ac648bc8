/*
 * Queues changed player data records and writes them out when the application pauses, loses focus
 * or quits, or when SaveToDisk is called. CreateInstance must run first: it builds the single
 * instance and, when the persistent object exists, subscribes its handlers to the
 * PlayerDataSaverEvents component there. Records enter through SubmitChangedData. Save copies the
 * set, clears it, then serializes and writes each record, logging failures one record at a time so
 * that one bad record does not stop the rest.
 */
using System.Collections.Generic;
using UnityEngine;


[DisallowMultipleComponent]
public class PlayerDataSaver
{
    /// <summary>
    /// A set, so a record submitted several times between saves is written only once.
    /// </summary>
    private HashSet<ISaveablePlayerData> changedData = new HashSet<ISaveablePlayerData>();

    public delegate void SavingStartedEventHandler(int changedDataCount);
    public event SavingStartedEventHandler SavingStarted;

    public static PlayerDataSaver Instance { get; private set; }

    public static void CreateInstance()
	{
		if (Instance == null)
		{
			Instance = new PlayerDataSaver();
            // Without the persistent object, no lifecycle events are hooked, so data is written
            // only by explicit SaveToDisk calls.
            if (QuateVia.Game.PersistentObjectExists())
			{
                var saverEvents = QuateVia.Game.PersistentObject.AddOrGetComponent<PlayerDataSaverEvents>();
				
				saverEvents.OnApplicationPauseListener += new PlayerDataSaverEvents.OnApplicationPauseHandler(Instance.OnApplicationPause);
				saverEvents.OnApplicationFocusListener += new PlayerDataSaverEvents.OnApplicationPauseHandler(Instance.OnApplicationFocus);
				saverEvents.OnApplicationQuitListener += new PlayerDataSaverEvents.OnApplicationQuitHandler(Instance.OnApplicationQuit);
			}
		}
	}

	internal void SubmitChangedData(ISaveablePlayerData data, QuateVia.player.DataChangeImportance importance)
	{
		var player = data.GetPlayer();
		// Records with no player, or whose player is read-only, are never queued.
		if (player == null || player.readOnly) return;

		changedData.Add(data);
	}

	void Save()
	{
		if(SavingStarted != null)
		{
			var changedDataCount = 0;
			lock (changedData)
			{
				changedDataCount = changedData.Count;
			}

            SavingStarted(changedDataCount);
		}

		try
		{
			var toSave = new List<ISaveablePlayerData>(changedData);
			// Cleared before writing, so a record that fails to serialize or write is dropped until
			// submitted again.
			changedData.Clear();

			// Records submitted mid-loop stay queued for the next save.
			foreach (var saveable in toSave)
			{
				var saveData = saveable.Serialize();

				// Null or empty output is logged and skipped, and the record is not queued again.
				if (saveData == null || saveData.Length == 0)
				{
					Debug.LogError("Serializing returned nothing " + saveable.GetType().Name);
					continue;
				}

				try
				{
					if (saveData != null && saveData.Length > 0)
						saveable.SaveToDisk(saveData);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
		} catch (System.InvalidOperationException)
		{
			//Collection got modified during enumeration
			//Has no negative effect besides having to save again
		} catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void SaveToDisk()
	{
		 Save();
	}

	public void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			SaveToDisk();
		}
	}

	public void OnApplicationFocus(bool focusStatus)
	{
		if(!focusStatus)
		{
			SaveToDisk();
		}
	}

	public void OnApplicationQuit()
	{
		SaveToDisk();
	}
}
