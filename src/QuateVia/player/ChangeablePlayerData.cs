namespace QuateVia.player
{
	/// <summary>
	/// Base of one player's saved data (progress, analysis data, avatar settings). A change raises
	/// ProgressChangeEvent with its importance and queues the data for the next save of
	/// PlayerDataSaver, which writes it through SaveToDisk.
	/// </summary>
	public abstract class ChangeablePlayerData : ISaveablePlayerData
	{
		public delegate void ProgressChangeDelegate(DataChangeImportance importance);

		public event ProgressChangeDelegate ProgressChangeEvent;

		public virtual long PlayerID { get; set; }

		public abstract byte[] Serialize();

		public abstract void SaveToDisk(byte[] data);

		/// <summary>
		/// The owner is looked up by PlayerID: the current player, else the loaded or cached one.
		/// </summary>
		public Player GetPlayer()
		{
			var current = PlayerHandler.CurrentPlayer;
			if (current != null && current.playerID == PlayerID)
				return current;
			return PlayerHandler.LoadPlayer(PlayerID);
		}

		protected virtual void Changed(DataChangeImportance importance = DataChangeImportance.Normal)
		{
			if (ProgressChangeEvent != null)
				ProgressChangeEvent(importance);

			if (PlayerDataSaver.Instance != null)
				PlayerDataSaver.Instance.SubmitChangedData(this, importance);
		}
	}
}
