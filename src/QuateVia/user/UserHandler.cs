/*
 * Keeps user records in a lazily created singleton, keyed by user ID and stored as a protobuf file
 * in the users directory. CreateInstance loads that file and makes sure a local parent user exists
 * under ID 0. It then picks the current user from the saved auto-login record, or falls back to
 * the local user. Changing CurrentUser sends the previous user's settings to the server and
 * notifies the new user. Auto-login records go through AutoLoginManager, and refresh-token removal
 * through AuthServer; after a token is removed the file is rewritten.
 */
using QuateVia.connection;
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using UnityEngine;
using QuateVia.Protobuf.User;

namespace QuateVia.user
{
	public sealed class UserHandler
	{
		private UserHandler()
		{
		}

		/// <summary>
		/// The first read builds the handler, so reading Instance can touch disk and select a user.
		/// </summary>
		public static UserHandler Instance
		{
			get
			{
				if (UserHandler.instance == null)
				{
					UserHandler.CreateInstance();
				}
				return UserHandler.instance;
			}
			private set
			{
				UserHandler.instance = value;
			}
		}

		public User CurrentUser
		{
			get
			{
				// After RemoveAutoLogin clears the field, the next read returns the local user;
				// this bypasses the setter, so UserSelected is not called on it.
				if (this.currentUser == null)
				{
					this.currentUser = this.users[UserHandler.LOCAL_USER_ID];
				}
				return this.currentUser;
			}
			set
			{
				// Assigning the user that is already current does nothing.
				if (this.currentUser != value)
				{
					if (this.currentUser != null)
					{
						this.currentUser.settings.SendToServer(false);
					}
					this.currentUser = value;
					this.currentUser.UserSelected();
				}
			}
		}

		public AutoLoginManager autoLoginManager { get; private set; }


		public static void CreateInstance()
		{
			if (UserHandler.instance != null)
			{
				Debug.Log("Recreating UserHandler");
			}
			UserHandler.instance = new UserHandler();
			UserHandler.instance.LoadFromFile();
			// Deserialize replaces the dictionary before parsing, so a failed load can leave it
			// empty but not null.
			if (UserHandler.instance.users == null)
			{
				UserHandler.instance.users = new Dictionary<long, User>();
			}
			// After this step the local user always exists, which HasActualUsers relies on.
			if (!UserHandler.instance.users.ContainsKey(UserHandler.LOCAL_USER_ID))
			{
				User user = new User(UserHandler.LOCAL_USER_ID, UserHandler.LOCAL_USERNAME);
				user.UserType = UserType.PARENT;
				user.isLocal = true;
				UserHandler.instance.users[UserHandler.LOCAL_USER_ID] = user;
				// The file is written only when the local user had to be created.
				UserHandler.instance.SaveToFile();
			}
			else
			{
				// A local user loaded from the file is marked local again on every startup,
				// whatever the file held.
				UserHandler.instance.users[UserHandler.LOCAL_USER_ID].isLocal = true;
			}
			UserHandler.instance.autoLoginManager = new AutoLoginManager();
			ProtoUserAutoLogin autoLogin = UserHandler.instance.autoLoginManager.GetAutoLogin();
			if (autoLogin != null)
			{
				if (UserHandler.instance.HasUser(autoLogin.userID))
				{
					// This goes through the setter; on first selection currentUser is still null,
					// so no settings are sent.
					UserHandler.instance.CurrentUser = UserHandler.instance.users[autoLogin.userID];
					ErrorLog.LogWithoutConsole("<color=lime>Current user:</color> " + UserHandler.instance.currentUser.UserName);
				}
				else
				{
					Debug.LogError("Saved user " + autoLogin.userID + " not found");
					// A saved ID with no matching user logs an error and falls back to the local
					// user.
					UserHandler.instance.CurrentUser = UserHandler.instance.users[UserHandler.LOCAL_USER_ID];
				}
			}
			else
			{
				UserHandler.instance.CurrentUser = UserHandler.instance.users[UserHandler.LOCAL_USER_ID];
			}
		}

		public void AddUser(User user)
		{
			this.users[user.UserID] = user;
		}

		public bool HasUser(long userID)
		{
			return this.users.ContainsKey(userID);
		}

		private bool LoadFromFile()
		{

			try
			{
				FileInfo usersFile = GetUsersFile();
				// A missing or zero-length file returns false and leaves the users dictionary as
				// it was.
				if (usersFile.Exists && usersFile.Length > 0L)
				{
					byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(usersFile);
					this.Deserialize(bytes);
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Failed to deserialize users file");
				Debug.LogException(e);
			}
			return false;
		}

		private void Deserialize(byte[] bytes)
		{
			this.users = new Dictionary<long, User>();
			ProtoUsersSave protoSave = QuateVia.ValtaNix.serialization.ProtoSerializer.DeserializeProtoObject<ProtoUsersSave>(bytes);
			if(protoSave.users != null) {
				foreach (ProtoUser protoUser in protoSave.users)
				{
					// If the file repeats an ID, the later entry replaces the earlier one.
					this.users[protoUser.userID] = new User(protoUser);
				}
			}
		}

		private static FileInfo GetUsersFile()
		{
			return new FileInfo(Path.Combine(DataStorage.Instance.GetUsersDir().FullName, UserHandler.USERS_FILE_NAME));
		}

		internal void SaveToFile()
		{
			FileInfo usersFile = GetUsersFile();
			if (!usersFile.Exists)
			{
				DirectoryInfo directory = usersFile.Directory;
				if (!directory.Exists)
				{
					directory.Create();
					directory.Refresh();
				}
			}
			ProtoUsersSave protoSave = new ProtoUsersSave();
			protoSave.users = new List<ProtoUser>(this.users.Count);
			foreach (User user in this.users.Values)
			{
				// Each User is added to the save list as a ProtoUser entry.
				protoSave.users.Add(user);
			}
			byte[] bytes = QuateVia.ValtaNix.serialization.ProtoSerializer.SerializeProtoObject<ProtoUsersSave>(protoSave);
			FileOperations.WriteBinaryFileAuto(bytes, usersFile, FileOperations.DefaultFileFlags);
			Debug.Log("Users file saved to " + usersFile.FullName);
		}

		internal bool HasActualUsers()
		{
			// The local user always counts as one entry, so {0, 42} gives true and {0} gives
			// false.
			return this.users.Count > 1;
		}

        internal User GetUser(long userID)
        {
			if (!this.users.ContainsKey(userID))
			{
				return null;
			}
			return this.users[userID];
        }

        internal User FindUser(string userName)
        {
			// This is a linear scan that returns the first match; if a name repeats, dictionary
			// order decides which user is returned.
			foreach(KeyValuePair<long, User> pair in this.users)
			{
				User user = pair.Value;
				if(user.UserName == userName)
				{
					return user;
				}
			}
			return null;
        }

        internal void SelectUser(long userID)
        {
			User user = this.GetUser(userID);
			if(user == null)
			{
				Debug.LogError("Could not find user " + userID);
			}
			else
			{
				Debug.Log("Selected user " + user.UserName);
			}
			this.CurrentUser = user;
        }

        internal void RemoveAutoLogin(bool removeFromServer)
        {
			// A null manager is treated the same as having no saved auto-login.
			ProtoUserAutoLogin currentLogin = this.autoLoginManager == null ? null : this.autoLoginManager.GetAutoLogin();
			if(currentLogin != null) {
				if (this.HasUser(currentLogin.userID))
				{
					User user = this.users[currentLogin.userID];
					// The server token is removed only for non-local users, and only when the
					// caller asks for it.
					if (!user.isLocal && removeFromServer)
					{
						RemoveRefreshToken(user);
					}
				}
				// The saved record is cleared even when its user ID is unknown.
				this.autoLoginManager.SaveAutoLogin(null);
			}
			// The field is set directly, bypassing the setter, so no settings are sent to the
			// server.
			this.currentUser = null;
        }

        internal void RemoveRefreshToken(User user)
        {
            if(user.RefreshToken != null) {
				// Nothing happens when the user has no token; otherwise the server call is queued
				// rather than made at once.
				AuthServer.Instance.QueueNetworkCall(
				() => {
            		AuthServer.Instance.RemoveRefreshToken(user, RemoveRefreshTokenCallback);
				}, 10);
			}
        }

        private void RemoveRefreshTokenCallback(User user, GraphoStatusCode result)
        {
			// The token and device name are cleared and saved whatever result code the server
			// returned.
			user.RefreshToken = null;
			user.deviceName = null;
            this.SaveToFile();
        }

        internal void SaveAutoLogin(User user)
        {
			ProtoUserAutoLogin autoLogin = new ProtoUserAutoLogin();
			// The game ID from the launch config is stored as a long next to the user ID.
			autoLogin.gameID = (long)LaunchConfig.Instance.gameID;
			autoLogin.userID = user.UserID;
			this.autoLoginManager.SaveAutoLogin(autoLogin);
		}

        private Dictionary<long, User> users = new Dictionary<long, User>();

		private User currentUser;

		public const long LOCAL_USER_ID = 0L;

		private static UserHandler instance;

		private static string USERS_FILE_NAME = "users.proto";

		private const short VERSION = 1;

		private const string LOCAL_USERNAME = "_local_user_";
	}
}
