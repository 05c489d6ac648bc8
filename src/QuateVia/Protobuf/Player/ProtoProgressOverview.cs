namespace QuateVia.Protobuf.Player {

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// Every member is optional, so a loaded overview can have null arrays and maps and zero times.
  /// </summary>
  [ProtoContract]
  public class ProtoProgressOverview {

    [ProtoMember(1, IsRequired = false)]
    public byte[] playerPicture = null;

    /// <summary>
    /// Time since the start of the game
    /// </summary>
    [ProtoMember(2, IsRequired = false)]
    public long totalPlayTime;

    [ProtoMember(3, IsRequired = false)]
    public long totalLevelTime;

    [Obsolete("Instead store number of correct and total trials in varyingData, so they can be updated easily")]
    [ProtoMember(4, IsRequired = false)]
    public float totalCorrectPercentage = 0f;

    [ProtoMember(5, IsRequired = false)]
    public long timeStamp;

    /// <summary>
    /// protobuf-net stores a dictionary as a list of key/value entries; an empty map is not
    /// written.
    /// </summary>
    [ProtoMember(6, IsRequired = false)]
    public Dictionary<string, string> stringsMap = null;

    /// <summary>
    /// This Analysis: 1.1 Quick overview
    /// </summary>
    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(0)]
    public int playerStatsDataVersion;

    /// <summary>
    /// Used to store key value pairs of data (values can be serialized)
    /// Use PlayerProgressData.VaryingDataKey to find existing key names.
    /// </summary>
    [ProtoMember(8, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, byte[]> varyingData;
  }

}
