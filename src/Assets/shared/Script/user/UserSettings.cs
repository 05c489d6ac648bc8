/*
 * Keeps per-user settings as a map from short keys to boxed values, writes the whole map to a
 * per-user local file on every effective change, and reconciles it with a server copy. loadLocal
 * must run before Get, Set or Serialize, since they all dereference currentSettings.
 * LoadFromServer fetches on a new thread, and the copy with the higher changeCount wins: a server
 * copy that is newer or equal replaces the local one and is saved to disk, otherwise the local
 * copy is pushed with force. Failed or impossible fetches are retried on the main thread through
 * Loom. Unforced uploads happen only after a successful fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuateVia;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.user;
using UnityEngine;
    
namespace Assets.shared.Script.user
{
	public class UserSettings
	{
		public class UserSettingsInternal
		{
			/// <summary>
			/// Incremented by each Set that stores a new value; LoadFromServer compares it to
			/// decide whether the server or the local copy is newer.
			/// </summary>
			public int changeCount;
			/// <summary>
			/// Keys are UserSetting values cast to short; values are what Set stored, or after
			/// loading, what GraphoSerializer.Read returned for the recorded DataType.
			/// </summary>
			public Dictionary<short, object> settings = new Dictionary<short, object>();
		}

		/// <summary>
		/// Written as the first byte by Serialize; DeSerialize reads it and ignores it.
		/// </summary>
		private const byte format = 1;

		private enum ServerSettingsFetchResult
		{
			notTriedYet,
			found,
			notfound
		}

		private UserSettings.UserSettingsInternal currentSettings;

		private User user;

		/// <summary>
		/// Set by Set and cleared only when setUserSettings reports OK; together with a found fetch
		/// result it allows an unforced SendToServer.
		/// </summary>
		private bool changedLocally;

		/// <summary>
		/// Once found, LoadFromServer returns at once and unforced uploads are allowed.
		/// </summary>
		private UserSettings.ServerSettingsFetchResult serverSettingsFetchResult;

		/// <summary>
		/// Delay in seconds before the next fetch after a failed request: 0, 2, 6, 14, 30 and so
		/// on, reset to 0 on success.
		/// </summary>
		private float retryTimer;

		public bool askForPlayerManagerPassword
		{
			get
			{
				return this.Get<bool>(UserSetting.AskForPasswordInPlayerManager, false);
			}
			internal set
			{
				this.Set<bool>(UserSetting.AskForPasswordInPlayerManager, value);
			}
		}

		public UserSettings(User user)
		{
			this.user = user;
		}

		/// <summary>
		/// An equal value is ignored, so it neither bumps changeCount nor rewrites the file; a new
		/// value is saved locally at once but only marked for a later SendToServer.
		/// </summary>
		public void Set<T>(UserSetting setting, T value)
		{
			object obj;
			this.currentSettings.settings.TryGetValue((short)setting, out obj);
			if (obj == null || !obj.Equals(value))
			{
				this.currentSettings.settings[(short)setting] = value;
				this.currentSettings.changeCount++;
				this.SaveLocally();
				this.changedLocally = true;
			}
		}

		/// <summary>
		/// The stored object is cast straight to T, so reading with another type than the stored
		/// one throws InvalidCastException instead of returning the default.
		/// </summary>
		public T Get<T>(UserSetting setting, T defaultValue)
		{
			object obj;
			if (this.currentSettings.settings.TryGetValue((short)setting, out obj))
			{
				return (T)obj;
			}
			return defaultValue;
		}

		private void SaveLocally()
		{
			byte[] data = Serialize();
			FileOperations.WriteBinaryFileAuto(data, this.GetSettingsFile());
		}

		/// <summary>
		/// Both a null from DeSerialize (unreadable data) and an IOException fall back to an empty
		/// map with changeCount 0.
		/// </summary>
		internal void loadLocal()
		{
			try
			{
				this.currentSettings = UserSettings.DeSerialize(FileOperations.ReadBinaryFileBytesAuto(this.GetSettingsFile()));
				if (this.currentSettings == null)
				{
					this.currentSettings = new UserSettings.UserSettingsInternal();
				}
			}
			catch (IOException)
			{
				this.currentSettings = new UserSettings.UserSettingsInternal();
			}
		}

		public void LoadFromServer()
		{
			if (this.serverSettingsFetchResult == UserSettings.ServerSettingsFetchResult.found)
			{
				return;
			}
			// No refresh token and no auth token: nothing to fetch with, and no retry is
			// scheduled.
			if (this.user.RefreshToken == null && string.IsNullOrEmpty(this.user.AuthToken))
			{
				return;
			}
			// Only the active user fetches; a retry that fires after the user has switched stops
			// here.
			if (UserHandler.Instance.CurrentUser != this.user)
			{
				return;
			}
			// With a refresh token but no auth token, or no connection, this polls again every 2
			// seconds without growing retryTimer.
			if (!GameServer.ConnectionAvailable || string.IsNullOrEmpty(this.user.AuthToken))
			{
				this.serverSettingsFetchResult = UserSettings.ServerSettingsFetchResult.notfound;
				Loom.QueueOnMainThread(delegate
				{
					this.LoadFromServer();
				}, 2f);
				return;
			}
			new Thread(() =>
			{
				GameServer.Instance.getUserSettings(this.user, delegate(GraphoStatusCode result, byte[] data)
				{
					if (result == GraphoStatusCode.OK)
					{
						this.retryTimer = 0f;
						Debug.Log("Got user settings from server");
						this.serverSettingsFetchResult = UserSettings.ServerSettingsFetchResult.found;
						UserSettings.UserSettingsInternal userSettingsInternal = UserSettings.DeSerialize(data);
						// Example: server changeCount 5 and local 3 keeps the server copy; local 7
						// forces an upload of the local copy; equal counts keep the server copy.
						if (userSettingsInternal != null && (this.currentSettings == null || userSettingsInternal.changeCount >= this.currentSettings.changeCount))
						{
							this.currentSettings = userSettingsInternal;
							this.SaveLocally();
						}
						else if (this.currentSettings != null)
						{
							this.SendToServer(true);
						}
					}
					else
					{
						// Grows the delay as retryTimer * 2 + 2; the retry runs on the main
						// thread.
						this.retryTimer = this.retryTimer * 2f + 2f;
						this.serverSettingsFetchResult = UserSettings.ServerSettingsFetchResult.notfound;
						Loom.QueueOnMainThread(delegate
						{
							this.LoadFromServer();
						}, this.retryTimer);
					}
				});
			}).Start();
		}

		public void SendToServer(bool force = false)
		{
			if ((this.changedLocally && this.serverSettingsFetchResult == UserSettings.ServerSettingsFetchResult.found) || force)
			{
				// The payload is serialized now, so Set calls made before the queued call runs are
				// not part of this upload.
				byte[] toSend = Serialize();
				GameServer.Instance.QueueNetworkCall(delegate
				{
					GameServer.Instance.setUserSettings(this.user, toSend, delegate(GraphoStatusCode result)
					{
						if (result == GraphoStatusCode.OK)
						{
							// Only success clears the flag; on failure the changes stay marked for
							// the next SendToServer.
							this.changedLocally = false;
						}
					});
				}, 10.0);
			}
		}

		/// <summary>
		/// Layout: format byte, changeCount as Int32, entry count as Int32, then for each entry an
		/// Int16 key, a DataType byte and the value through GraphoSerializer; DeSerialize reads in
		/// the same order.
		/// </summary>
		private byte[] Serialize()
		{
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
				{
					binaryWriter.Write(UserSettings.format);
					binaryWriter.Write(this.currentSettings.changeCount);
					binaryWriter.Write(this.currentSettings.settings.Count);
					foreach (KeyValuePair<short, object> current in this.currentSettings.settings)
					{
						binaryWriter.Write(current.Key);
						object value = current.Value;
						DataType dataType = value.GetDataType();
						binaryWriter.Write((byte)dataType);
						GraphoSerializer.Write(binaryWriter, dataType, value);
					}
				}
				result = memoryStream.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Any exception, including null or truncated data, is logged and gives null, which callers
		/// treat as no usable settings.
		/// </summary>
		private static UserSettings.UserSettingsInternal DeSerialize(byte[] data)
		{
			UserSettings.UserSettingsInternal result;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(data, 0, data.Length))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						UserSettings.UserSettingsInternal userSettingsInternal = new UserSettings.UserSettingsInternal();
						binaryReader.ReadByte();
						userSettingsInternal.changeCount = binaryReader.ReadInt32();
						int settingCount = binaryReader.ReadInt32();
						// The capacity is the stored count plus 10 spare slots.
						userSettingsInternal.settings = new Dictionary<short, object>(settingCount + 10);
						for (int i = 0; i < settingCount; i++)
						{
							short key = binaryReader.ReadInt16();
							DataType type = (DataType)binaryReader.ReadByte();
							object value = GraphoSerializer.Read(binaryReader, type);
							userSettingsInternal.settings[key] = value;
						}
						result = userSettingsInternal;
					}
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
				result = null;
			}
			return result;
		}

		private FileInfo GetSettingsFile()
		{
			return DataStorage.Instance.GetUserGameFile(this.user.UserID, "usersettings.dat");
		}
	}
}
