/*
 * Keeps a named group of player IDs in a protobuf file in the player-groups directory, along with
 * a lazily filled map of loaded Player objects. Instances come from the static load and create
 * methods, which cache them by full file path so later loads of the same file return the same
 * object. The playerIDs list is what gets saved; the player map is rebuilt from it whenever the
 * two counts differ, and IDs whose player cannot be loaded are dropped and the file is re-saved.
 * Default and archived groups are stored under their name, all others under their numeric ID.
 * Static helpers read or patch group files directly without creating an instance.
 */
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.player{
    public class PlayerGroup : IGraphoSerializable, IEquatable<PlayerGroup>{
        /// <summary>
        /// Loaded players keyed by ID; kept in step with playerIDs only by comparing counts in
        /// EnsurePlayersLoaded.
        /// </summary>
        private Dictionary<long, Player> _players = null;

        /// <summary>
        /// Reserved IDs for the default and archived groups; the suffixes below mark the same
        /// groups by name.
        /// </summary>
        public const long DEFAULT_GROUP_ID = -1;
        public const long ARCHIVED_GROUP_ID = -2;
        public const string DEFAULT_GROUP_SUFFIX = "_default";
        public const string ARCHIVED_GROUP_SUFFIX = "_archived";

        public long groupID { get; set; }

        public string groupName { get; set; }

        public List<long> playerIDs { get; set; }

        public bool isShared { get; set; }

        // Static cache so same instance is shared
        private static Dictionary<string, PlayerGroup> CachedPlayerGroups = new Dictionary<string, PlayerGroup>();

        /// <summary>
        /// Used only by LoadPlayerGroup, which catches the IOException that Deserialize throws on
        /// empty data.
        /// </summary>
        private PlayerGroup(byte[] serializedData){
            this.Deserialize(serializedData);
        }

        /// <summary>
        /// playerIDs must exist before players is assigned, because the players setter clears and
        /// refills playerIDs.
        /// </summary>
        private PlayerGroup(long groupID, string groupName){
            if (string.IsNullOrEmpty(groupName)){
                Debug.LogError("Group name cannot be empty");
                groupName = "A";
            }
            this.groupID = groupID;
            this.groupName = groupName;
            playerIDs = new List<long>();
            players = new Dictionary<long, Player>();
        }

        internal bool isDefaultOrArchived { // Is this default or archived player group
            get { return isDefault || isArchived; }
        }

        internal bool isDefault { // Is this default player group
            // Either test is enough: a group with ID 7 named "x_default" counts as default and is
            // saved as "x_default.proto".
            get { return (groupID == DEFAULT_GROUP_ID) || groupName.EndsWith(DEFAULT_GROUP_SUFFIX); }
        }

        internal bool isArchived { // Is this archived player group
            get { return (groupID == ARCHIVED_GROUP_ID) || groupName.EndsWith(ARCHIVED_GROUP_SUFFIX); }
        }

        // Number of players in group
        public int count{
            // Counts the stored IDs, so reading it never triggers player loading.
            get{ return playerIDs.Count; }
        }

        /// <summary>
        /// The getter loads players on demand; the setter replaces the map and rewrites playerIDs
        /// from its keys, so a null map throws on Count.
        /// </summary>
        private Dictionary<long, Player> players{
            get{
                EnsurePlayersLoaded();
                return _players;
            }
            set{
                _players = value;
                playerIDs.Clear();
                if (_players.Count > 0){
                    playerIDs.AddRange(_players.Keys);
                }
            }
        }

        public Dictionary<long, Player>.ValueCollection iterablePlayers{
            get{ return players.Values; }
        }

        private void EnsurePlayersLoaded(){
            // Example: playerIDs [1,2,3] with an empty map reloads all three; if player 2 fails to
            // load, playerIDs becomes [1,3] and the group file is rewritten.
            if (playerIDs.Count != _players.Count){ // Only reload if count differs
                _players = new Dictionary<long, Player>();
                bool playerOrGroupCorrupt = false;
                for (int i = playerIDs.Count - 1; i >= 0; i--){ // Iterate in reverse so we can remove players IDs in place if needed
                    long playerID = playerIDs[i];
                    Player player = PlayerHandler.LoadPlayer(playerID);
                    if (player != null){
                        _players[playerID] = player;
                    } else {
                        Debug.LogWarning("Could not load player " + playerID);
                        playerIDs.RemoveAt(i);
                        playerOrGroupCorrupt = true;
                    }
                }
                // Saving writes the reduced ID list to the GetFileName path, so unloadable IDs are
                // not retried on the next load.
                if (playerOrGroupCorrupt){
                    Debug.Log("Processed corrupt player data, saving updated player group file.");
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// Two groups are equal when their names match, whatever their IDs or members.
        /// </summary>
        public bool Equals(PlayerGroup other){
            return (other != null) && this.groupName == other.groupName;
        }

        public void Deserialize(byte[] bytes){
            if (bytes == null || bytes.Length <= 0){
                throw new IOException("Trying to deserialize empty data");
            }

            ProtoPlayerGroup proto = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);

            groupID = proto.groupID;
            groupName = proto.groupName;
            // The group keeps the proto's list object itself rather than a copy.
            playerIDs = proto.playerIDs;
            isShared = proto.isShared;

            // Sanity check that the list is not null
            if (playerIDs == null){
                playerIDs = new List<long>(); ;
            }

            // An empty map makes the first players access load every stored ID, unless the list is
            // empty.
            _players = new Dictionary<long, Player>();

            ErrorLog.LogWithoutConsole("Loaded " + groupName);
        }

        public GraphoSerializableID GetSerializableID(){
            return GraphoSerializableID.PlayerGroup;
        }

        public byte[] Serialize(){
            // The proto is given the group's own playerIDs list object.
            ProtoPlayerGroup proto = new ProtoPlayerGroup {
                groupID = groupID,
                groupName = groupName,
                playerIDs = playerIDs,
                isShared = isShared
            };
            return ProtoSerializer.SerializeProtoObject(proto);
        }

        public static PlayerGroup LoadPlayerGroupByName(string groupName){
            FileInfo groupFile = GetPlayerGroupFile(groupName);
            return LoadPlayerGroup(groupFile);
        }

        public static PlayerGroup LoadPlayerGroup(long groupID){
            FileInfo groupFile = GetPlayerGroupFile(groupID);
            return LoadPlayerGroup(groupFile);
        }

        /// <summary>
        /// Returns null after logging if the file is missing, empty or fails to load; only
        /// successful loads are cached.
        /// </summary>
        private static PlayerGroup LoadPlayerGroup(FileInfo groupFile){
            try{
                // Search in cache
                PlayerGroup playerGroup = null;
                // The key is the full path, so loading by name and by ID reach separate entries
                // unless both resolve to the same file.
                if (CachedPlayerGroups.TryGetValue(groupFile.FullName, out playerGroup)){
                    return playerGroup;
                }

                if (groupFile.Exists && groupFile.Length > 0){
                    // Load file
                    byte[] serializedData = FileOperations.ReadBinaryFileBytesAuto(groupFile);
                    playerGroup = new PlayerGroup(serializedData);
                    CachedPlayerGroups[groupFile.FullName] = playerGroup; // Store instance in static cache
                    return playerGroup;
                } else {
                    Debug.Log("Player group file not found " + groupFile.FullName);
                }
            } catch(Exception e){ Debug.LogException(e); }
            return null;
        }

        internal static PlayerGroup CreatePlayerGroup(long groupID, string groupName){
            PlayerGroup playerGroup = new PlayerGroup(groupID, groupName);
            // The new group is cached but not written; it exists on disk only after SaveToFile,
            // though cached lookups of its path return it before that.
            CachedPlayerGroups[playerGroup.GetFileName().FullName] = playerGroup; // Store instance in static cache
            return playerGroup;
        }

        public static void ClearCacheForTesting(){
            CachedPlayerGroups.Clear();
        }

        /// <summary>
        /// The path must match how the group is later loaded: LoadPlayerGroupByName for default and
        /// archived groups, LoadPlayerGroup by ID for others.
        /// </summary>
        internal FileInfo GetFileName(){
            FileInfo groupFile = null;
            if (isDefault || isArchived) { // Default or archived group uses groupName as filename
                groupFile = GetPlayerGroupFile(groupName);
            } else {
                groupFile = GetPlayerGroupFile(groupID);
            }
            return groupFile;
        }

        internal void SaveToFile(){
            FileInfo groupFile = GetFileName();
            byte[] bytes = Serialize();

            FileOperations.WriteBinaryFileAuto(bytes, groupFile, FileOperations.DefaultFileFlags);

            ErrorLog.LogWithoutConsole("PlayerGroup file saved to "+groupFile.FullName);
        }

        private static FileInfo GetPlayerGroupFile(long groupID){
            DirectoryInfo playerGroupsDirectory = DataStorage.Instance.GetPlayerGroupsDir();
            // For example, ID 42 gives "42.proto" and the default ID gives "-1.proto".
            FileInfo playerGroupFile = new FileInfo(Path.Combine(playerGroupsDirectory.FullName, groupID + ".proto"));
            return playerGroupFile;
        }
        private static FileInfo GetPlayerGroupFile(string groupName){
            DirectoryInfo playerGroupsDirectory = DataStorage.Instance.GetPlayerGroupsDir();
            FileInfo playerGroupFile = new FileInfo(Path.Combine(playerGroupsDirectory.FullName, groupName + ".proto"));
            return playerGroupFile;
        }

        /// <summary>
        /// Checks only the stored IDs, without loading any players.
        /// </summary>
        public bool ContainsPlayerID(long playerID){
            return playerIDs.Contains(playerID);
        }
        /// <summary>
        /// Loads the players if needed; the name match is exact and case-sensitive, unlike
        /// GetPlayer(string).
        /// </summary>
        internal bool ContainsPlayerName(string playerName){
            foreach (var player in this.iterablePlayers){
                if (player.playerName == playerName && !(player.IsArchived()) ){ // Exclude archived players because those should be replacable
                    return true;
                }
            }
            return false;
        }

        public Player GetPlayer(long playerID){
            Player player = null;
            players.TryGetValue(playerID, out player);
            return player;
        }

        /// <summary>
        /// Case-insensitive match that returns the first hit in dictionary enumeration order.
        /// </summary>
        public Player GetPlayer(string playerName){
            foreach (Player player in iterablePlayers){
                if (player.playerName.Equals(playerName, StringComparison.OrdinalIgnoreCase)){
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Lets the caller gather results from several groups into one dictionary; a player found
        /// twice is stored once under its ID.
        /// </summary>
        internal void GetUnregisteredPlayers(ref Dictionary<long, Player> results){
            if (results == null){
                results = new Dictionary<long, Player>();
            }
            foreach (var player in this.iterablePlayers){
                if (!player.IsRegistered){
                    results[player.playerID] = player;
                }
            }
        }

        public bool HasUnregisteredPlayers(){
            foreach (var player in this.iterablePlayers){
                if (!player.IsRegistered){
                    return true;
                }
            }
            return false;
        }

        // Modify player ID in group file directly, without loading the group
        public static void FixPlayerID(FileInfo file, long oldID, long newID){
            if (file == null || !file.Exists || file.Length <= 0){
                throw new IOException("Invalid player group file");
            }
            byte[] serializedData = FileOperations.ReadBinaryFileBytesAuto(file);

            if (serializedData == null || serializedData.Length <= 0){
                throw new Exception("Trying to deserialize empty data");
            }
            ProtoPlayerGroup proto = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(serializedData);

            // Removes one occurrence of oldID and appends newID at the end; if oldID is absent,
            // the file is left untouched.
            if (proto.playerIDs != null && proto.playerIDs.Contains(oldID)){
                proto.playerIDs.Remove(oldID);
                proto.playerIDs.Add(newID);
                byte[] bytes = ProtoSerializer.SerializeProtoObject(proto);
                FileOperations.WriteBinaryFileAuto(bytes, file, FileOperations.DefaultFileFlags);
            }
        }

        // Open every group and return compiled list of all player IDs
        internal static List<long> GetAllPlayerIDsInGroups(){
            // IDs are collected without removing duplicates, so a player in several groups appears
            // once per group.
            List<long> playerIDs = new List<long>();

            DirectoryInfo playerGroupsDirectory = DataStorage.Instance.GetPlayerGroupsDir();
            if (playerGroupsDirectory.Exists){
                FileInfo[] playerGroupFiles = playerGroupsDirectory.GetFiles("*.proto");
                foreach (var file in playerGroupFiles){
                    if (file.Exists && file.Length > 0){
                        byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                        // Only deserialization is inside the try; an exception from reading the
                        // file escapes this method.
                        try{
                            ProtoPlayerGroup proto = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
                            if (proto.playerIDs != null){
                                playerIDs.AddRange(proto.playerIDs);
                            }
                        } catch(Exception e){
                            Debug.LogError("Error reading: " + file.FullName);
                            Debug.LogException(e);
                        }
                    }
                }
            }
            return playerIDs;
        }

        /// <summary>
        /// Example: IDs [1,2] with map {1,2}; removing 2 leaves IDs [1], the players getter sees
        /// counts 1 and 2 and rebuilds the map as {1}, and the map Remove then finds nothing.
        /// </summary>
        public bool RemovePlayer(long playerID){
            bool result = playerIDs.Remove(playerID);
            players.Remove(playerID);
            return result;
        }

        public void AddPlayer(Player player){
            if (!playerIDs.Contains(player.playerID)){
                playerIDs.Add(player.playerID);
            }
            // A group with no loaded players stays unloaded; the next players access sees the
            // larger ID count and loads everyone, including this player.
            if (_players != null && _players.Count > 0){ // Do not create players obj
                _players[player.playerID] = player;
            }
        }

        internal void SetPlayers(Dictionary<long, Player> players){
            // Goes through the players setter, which replaces playerIDs with the map's keys.
            this.players = players;
        }

        public void UnloadPlayers(){
            // The next players access reloads every player from files, as long as playerIDs is not
            // empty.
            _players.Clear();
        }
    }
}
