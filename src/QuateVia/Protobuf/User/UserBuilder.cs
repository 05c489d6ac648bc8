/*
 * Protobuf-net contracts for locally saved user accounts, their rights in player groups, the
 * container that holds all users, and an auto-login pairing of a game and a user. Many members are
 * Obsolete but keep their tags, so older saves still load. Newer members replace them: group
 * rights replace group names, currentPlayerGroupID replaces currentPlayerGroupName, and the users
 * list replaces usersOld.
 */
namespace QuateVia.Protobuf.User {

  using System;
  using System.ComponentModel;
  using System.Collections.Generic;

  using ProtoBuf;

  [ProtoContract]
  public class ProtoUser {

    [ProtoMember(1, IsRequired = true)]
    public long userID;

    [ProtoMember(2, IsRequired = true)]
    public string userName;

    //No longer saved
    [Obsolete("Password hash is no longer saved locally!")]
    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public string passwordHash;

    /// <summary>
    /// Optional, and omitted from the data when null.
    /// </summary>
    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(null)]
    public string refreshToken;

    [ProtoMember(5, IsRequired = true)]
    public byte userType;

    /// <summary>
    /// Player ID's already saved in the player groups
    /// </summary>
    [Obsolete("PlayerGroups are used instead now")]
    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(null)]
    public List<long> playerIDs;

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(null)]
    public List<long> gameIDs;

    /// <summary>
    /// recentTimeStamps used for sorting
    /// </summary>
    [ProtoMember(8, IsRequired = true)]
    public long timeStamp;

    /// <summary>
    /// playerGroupRights below holds group membership as user and group IDs together with a rights
    /// type.
    /// </summary>
    [Obsolete("User playerGroupRights instead")]
    [ProtoMember(9, IsRequired = false)]
    [DefaultValue(null)]
    public List<string> playerGroupNames;

    /// <summary>
    /// Unlike its neighbours, this member sets neither IsRequired nor DefaultValue, so protobuf-net
    /// writes it whenever it is not null.
    /// </summary>
    [ProtoMember(10)]
    public string deviceName;

    [Obsolete("Use currentPlayerGroupID instead")]
    [ProtoMember(11, IsRequired = false)]
    [DefaultValue(null)]
    public string currentPlayerGroupName;

    /// <summary>
    /// Holds the current group by ID. It reads back as 0 when the value was never written.
    /// </summary>
    [ProtoMember(12, IsRequired = false)]
    [DefaultValue(0)]
    public long currentPlayerGroupID;

    [ProtoMember(13, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoPlayerGroupRights> playerGroupRights;

    [Obsolete("No longer user, default group saving on the server was changed")]
    [ProtoMember(14, IsRequired = false)]
    [DefaultValue(0)]
    public long defaultGroupID;

    [Obsolete("No longer user, archived group saving on the server was changed")]
    [ProtoMember(15, IsRequired = false)]
    [DefaultValue(0)]
    public long archivedGroupID;

  }

  /// <summary>
  /// Links one user to one group with an integer rights type. A user holds one entry for each
  /// group.
  /// </summary>
  [ProtoContract]
  public class ProtoPlayerGroupRights {

    [ProtoMember(1, IsRequired = true)]
    public long userID;

    [ProtoMember(2, IsRequired = true)]
    public long groupID;

    [ProtoMember(3, IsRequired = true)]
    public int rightsType;
  }

  [ProtoContract]
  public class ProtoUsersSave {

    [Obsolete("User auto logins are now saved separately")]
    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(0)]
    public long savedUserID;

    /// <summary>
    /// Saves written with the keyed dictionary fill only tag 2. Newer saves use the users list at
    /// tag 3, so code that loads old data has to look at both.
    /// </summary>
    [Obsolete]
    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<long, ProtoUser> usersOld;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoUser> users;
  }

  /// <summary>
  /// Pairs a game ID with the user ID to log in automatically. Both are required.
  /// </summary>
  [ProtoContract]
  public class ProtoUserAutoLogin {

    [ProtoMember(1, IsRequired = true)]
    public long gameID;

    [ProtoMember(2, IsRequired = true)]
    public long userID;
  }

}
