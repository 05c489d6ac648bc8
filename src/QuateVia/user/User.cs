/*
 * Wraps a serialized user record (ProtoUser) and exposes most of its fields as properties that
 * read and write straight through to it, while isLocal, AuthToken, playerToken and the settings
 * object live only on the wrapper. Player groups are resolved on demand: the default and archived
 * groups are found by a name built from the user ID and are created and saved when absent, while
 * any other group is loaded only if its ID appears in playerGroupRights. CurrentGroup caches the
 * chosen group and writes its ID back into the record, so Serialize persists the selection.
 */
namespace QuateVia.user
{
    using Protobuf.User;
    using System;
    using System.Collections.Generic;

    public class User
    {
        /// <summary>
        /// Backing record for every persisted field; Serialize writes only this, and the implicit
        /// conversions hand out or adopt this same instance.
        /// </summary>
        private Protobuf.User.ProtoUser protoData; // Is set

        public Assets.shared.Script.user.UserSettings settings;

        /// <summary>
        /// Stored as raw ticks; reading rebuilds the DateTime from them, so the Kind is not kept
        /// and comes back unspecified.
        /// </summary>
        public DateTime lastPlayerProfileUpdateOnServer
        {
            get
            {
                return new DateTime(protoData.timeStamp);
            }
            set
            {
                protoData.timeStamp = value.Ticks;
            }
        }

        public User()
        {
            protoData = new Protobuf.User.ProtoUser();
            settings = new Assets.shared.Script.user.UserSettings(this);
        }

        /// <summary>
        /// Chains to the parameterless constructor, then builds a fresh record and settings again
        /// before setting the ID, the name and an empty rights list.
        /// </summary>
        public User(long userID, string userName) : this()
        {
            protoData = new Protobuf.User.ProtoUser();
            UserID = userID;
            UserName = userName;
            settings = new Assets.shared.Script.user.UserSettings(this);
            playerGroupRights = new List<ProtoPlayerGroupRights>();
        }

        /// <summary>
        /// Adopts the given record without copying it, and creates an empty rights list only when
        /// the record has none, so existing rights are kept.
        /// </summary>
        public User(ProtoUser protoUser)
        {
            protoData = protoUser;
            settings = new Assets.shared.Script.user.UserSettings(this);
            if (playerGroupRights == null)
                playerGroupRights = new List<ProtoPlayerGroupRights>();
        }

        public bool isLocal                                                     { get; set; }

        public long UserID
        {
            get => protoData.userID;
            set => protoData.userID = value;
        }
        public string UserName
        {
            get => protoData.userName;
            set => protoData.userName = value;
        }
        internal void UserSelected()
        {
            settings.loadLocal();
        }

        public string deviceName
        {
            get => protoData.deviceName;
            set => protoData.deviceName = value;
        }
        public string RefreshToken
        {
            get => protoData.refreshToken;
            set => protoData.refreshToken = value;
        }
        /// <summary>
        /// Held only in memory and never serialized, like isLocal and playerToken.
        /// </summary>
        public string AuthToken                                                 { get; set; }



        public PlayerToken playerToken                                          { get; set; }



        /// <summary>
        /// Kept in the record as a byte and cast back to the enum on read.
        /// </summary>
        public UserType UserType
        {
            get => (UserType)protoData.userType;
            set => protoData.userType = (byte)value;
        }

        [Obsolete("User playerGroupRights instead")]
        public List<string> PlayerGroupNames                                    { get => protoData.playerGroupNames; set => protoData.playerGroupNames = value; }

        /// <summary>
        /// Group IDs the user holds rights for; apart from the default and archived IDs,
        /// LoadPlayerGroup and GetAllPlayerGroups load only groups listed here.
        /// </summary>
        public List<ProtoPlayerGroupRights> playerGroupRights                   { get => protoData.playerGroupRights; set => protoData.playerGroupRights = value; }

        /// <summary>
        /// Returns the currently selected player group.
        /// </summary>
        public player.PlayerGroup CurrentGroup
        {
            get
            {
                // Lazy load: the stored ID is tried first; a zero ID, or a group that does not
                // load, falls back to the default group, whose ID is written back and saved
                // through UserHandler. For example, with a stored ID of 0 the default group is
                // loaded and the record's ID becomes DEFAULT_GROUP_ID.
                if (_currentGroup == null)
                {
                    long groupID = protoData.currentPlayerGroupID;
                    if (groupID != 0)
                        _currentGroup = LoadPlayerGroup(groupID);

                    if (_currentGroup == null)
                    {
                        _currentGroup = LoadDefaultGroup();
                        protoData.currentPlayerGroupID = _currentGroup.groupID;
                        UserHandler.Instance.SaveToFile();
                    }
                }
                return _currentGroup;
            }
            set
            {
                // Assigning null stores ID 0, so the next read falls back to the default group;
                // every assignment also drops playerToken.
                _currentGroup = value;
                if (_currentGroup != null)
                    protoData.currentPlayerGroupID = _currentGroup.groupID;
                else
                    protoData.currentPlayerGroupID = 0;
                playerToken = null;
            }
        }
        /// <summary>
        /// Cache for CurrentGroup; ResetCurrentPlayerGroup clears it without touching the stored
        /// ID.
        /// </summary>
        private player.PlayerGroup _currentGroup;

        /// <summary>
        /// Returns the protodata for this object.
        /// </summary>
        public byte[] Serialize()
        {
            // Only the record is written; settings, isLocal, AuthToken and playerToken are left
            // out.
            return ValtaNix.serialization.ProtoSerializer.SerializeProtoObject<ProtoUser>(protoData);
        }

        public void UserLoggedOut()
        {
            UnityEngine.Debug.Log("User logged out");
            // Goes through the setter, which zeroes the stored group ID and drops the player
            // token.
            CurrentGroup = null;
        }

        #region casting_conversions

        public static implicit operator ProtoUser(User user)
        {
            // Returns the wrapper's own record, so changes made to it show up in this User.
            return user.protoData;
        }

        public static implicit operator User(ProtoUser protoUser)
        {
            // The object initializer runs the parameterless constructor first, so settings exist,
            // then swaps in the given record; unlike the ProtoUser constructor it does not create
            // a missing rights list.
            return new User { protoData = protoUser };
        }
        #endregion

        /// <summary>
        /// Retrun the player object with the same playerID from the current player group.
        /// If playerID is 0 and the current player is a test player returns the current player.
        /// </summary>
        /// <param name="playerID"></param>
        public player.Player GetPlayer(long playerID)
        {
            // The test player ID bypasses the group: it resolves only to the current player, and
            // only when that player is a test player; otherwise null.
            if (playerID == player.PlayerHandler.TEST_PLAYER_ID)
            {
                if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.IsTestPlayer)
                    return player.PlayerHandler.CurrentPlayer;
                return null;
            }

            return CurrentGroup.GetPlayer(playerID);
        }

        /// <summary>
        /// Retrun the player object with the same name from the current player group.
        /// </summary>
        /// <param name="playerName"></param>
        public player.Player GetPlayer(string playerName)
        {
            return CurrentGroup.GetPlayer(playerName);
        }

        public static string GetDefaultPlayerGroupName(long userID)
        {
            // Concatenates the numeric ID and the suffix, e.g. user 42 gives "42" followed by
            // DEFAULT_GROUP_SUFFIX; LoadDefaultGroup finds the group by this name.
            return userID + player.PlayerGroup.DEFAULT_GROUP_SUFFIX;
        }

        public static string GetArchivedPlayerGroupName(long userID)
        {
            return userID + player.PlayerGroup.ARCHIVED_GROUP_SUFFIX;
        }

        public void ResetCurrentPlayerGroup()
        {
            _currentGroup = null;
        }
        public List<player.PlayerGroup> GetAllPlayerGroups()
        {
            var playerGroups = new List<player.PlayerGroup>();
            // Groups that fail to load are skipped, so the result can be shorter than the rights
            // list.
            if (playerGroupRights != null)
                foreach (ProtoPlayerGroupRights rights in playerGroupRights)
                {
                    var playerGroup = LoadPlayerGroup(rights.groupID);
                    if(playerGroup != null)
                        playerGroups.Add(playerGroup);
                }
            return playerGroups;
        }

        public player.PlayerGroup LoadPlayerGroup(long groupID)
        {
            // The default and archived IDs are resolved by name instead of through the rights
            // list, and their group is created if missing.
            if (groupID == player.PlayerGroup.DEFAULT_GROUP_ID)
                return LoadDefaultGroup();
            if (groupID == player.PlayerGroup.ARCHIVED_GROUP_ID)
                return LoadArchivedGroup();

            // Any other ID is loaded only if the user holds rights for it; otherwise null, which
            // makes CurrentGroup fall back to the default group. Needs playerGroupRights to be
            // non-null.
            for (int i = 0; i < playerGroupRights.Count; i++)
            {
                ProtoPlayerGroupRights rights = playerGroupRights[i];
                if (rights.groupID == groupID)
                    return player.PlayerGroup.LoadPlayerGroup(rights.groupID);
            }
            return null;
        }
        public player.PlayerGroup CreatePlayerGroup(long groupID, string groupName)
        {
            return player.PlayerGroup.CreatePlayerGroup(groupID, groupName);
        }
        public player.PlayerGroup LoadDefaultGroup()
        {
            // A group found on disk gets DEFAULT_GROUP_ID set in memory, whatever ID it was saved
            // with.
            var defaultGroup = player.PlayerGroup.LoadPlayerGroupByName(GetDefaultPlayerGroupName(UserID));
            if (defaultGroup == null)
            {
                UnityEngine.Debug.Log("Creating local default players group.");
                // Created with the fixed default ID and saved at once, so later lookups by name
                // find it.
                defaultGroup = CreatePlayerGroup(player.PlayerGroup.DEFAULT_GROUP_ID, GetDefaultPlayerGroupName(UserID));
                defaultGroup.SaveToFile();
            }
            else
                defaultGroup.groupID = player.PlayerGroup.DEFAULT_GROUP_ID;

            return defaultGroup;
        }
        public player.PlayerGroup LoadArchivedGroup()
        {
            // Same steps as LoadDefaultGroup with the archived name and ID.
            var archivedGroup = player.PlayerGroup.LoadPlayerGroupByName(GetArchivedPlayerGroupName(UserID));

            if (archivedGroup == null)
            {
                UnityEngine.Debug.Log("Creating local archived players group.");
                archivedGroup = CreatePlayerGroup(player.PlayerGroup.ARCHIVED_GROUP_ID, GetArchivedPlayerGroupName(UserID));
                archivedGroup.SaveToFile();
            }
            else
                archivedGroup.groupID = player.PlayerGroup.ARCHIVED_GROUP_ID;

            return archivedGroup;
        }
        public static player.PlayerGroup LoadLocalUserPlayerGroup()
        {
            // Looks up by name only and, unlike LoadDefaultGroup, does not create the group when
            // missing.
            return player.PlayerGroup.LoadPlayerGroupByName(GetDefaultPlayerGroupName(UserHandler.LOCAL_USER_ID));
        }

        public bool HasPlayer()
        {
            // Checks the current group first, which may be the default group outside the rights
            // list, then loads each group from the rights list until one has players.
            var current = CurrentGroup;
            if (current.count > 0)
                return true;
            var allGroups = GetAllPlayerGroups();
            foreach (var group in allGroups)
            {
                if (group.count > 0)
                    return true;
            }

            return false;
        }

        public class PlayerToken
        {
            string token;

            long[] validPlayerIDs;

            public PlayerToken(string token, long[] validPlayerIDs)
            {
                this.token = token;
                this.validPlayerIDs = validPlayerIDs;
            }

            public string GetToken()
            {
                return token;
            }

            public bool HasRightsForPlayer(long id)
            {
                // A token of zero or one character grants nothing, whatever IDs it lists;
                // otherwise a linear scan of the ID array decides.
                if (token.Length <= 1)
                    return false;

                for (int i = 0; i < validPlayerIDs.Length; i++)
                {
                    if (validPlayerIDs[i] == id)
                        return true;
                }
                return false;
            }

            public bool HasPlayerIDs
            {
                get
                {
                    // False for both a null and an empty ID array.
                    return validPlayerIDs != null && validPlayerIDs.Length > 0;
                }
            }
        }

    }
}
