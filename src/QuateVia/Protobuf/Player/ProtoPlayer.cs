/*
 * Protobuf-net contract for a player record. Only the ID, name and gender are required. Most
 * optional members declare a DefaultValue, so a value equal to it is not written and reads back as
 * that default. Personal-data fields and graphoPoints are marked Obsolete but keep their member
 * numbers, so older saves still deserialize.
 */
namespace QuateVia.Protobuf.Player {

  using System;
  using System.ComponentModel;

  using ProtoBuf;

  [ProtoContract]
  public class ProtoPlayer {

    [ProtoMember(1, IsRequired = true)]
    public long playerID;

    [ProtoMember(2, IsRequired = true)]
    public string playerName;

    /// <summary>
    /// 0 is male and 1 is female.
    /// </summary>
    [ProtoMember(3, IsRequired = true)]
    public byte gender;

    /// <summary>
    /// Obsolete members keep their tags, and reusing numbers 4 to 8 for new fields would make older
    /// data decode into the wrong members.
    /// </summary>
    [Obsolete("We don't collect or store personal data")]
    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0)]
    public int birthYear;

    [Obsolete("We don't collect or store personal data")]
    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(null)]
    public string firstName;

    [Obsolete("We don't collect or store personal data")]
    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(null)]
    public string surName;

    [Obsolete("We don't collect or store personal data")]
    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(null)]
    public string birthPlace;

    [Obsolete("We don't collect or store personal data")]
    [ProtoMember(8, IsRequired = false)]
    [DefaultValue(0)]
    public long birthDate;

    /// <summary>
    /// Written only when true, because false equals the declared default.
    /// </summary>
    [ProtoMember(9, IsRequired = false)]
    [DefaultValue(false)]
    public bool excludeFromAnalysis;

    [ProtoMember(10, IsRequired = false)]
    [DefaultValue(0)]
    public long timeStamp;

    [Obsolete("Game specific data is stored in player's game data")]
    [ProtoMember(11, IsRequired = false)]
    [DefaultValue(0)]
    public long graphoPoints;

    [ProtoMember(12, IsRequired = false)]
    [DefaultValue(null)]
    public string additionalText;

    [ProtoMember(13, IsRequired = false)]
    [DefaultValue(0)]
    public long created;

    /// <summary>
    /// A second long ID beside playerID; it reads back as 0 when it was never set.
    /// </summary>
    [ProtoMember(14, IsRequired = false)]
    [DefaultValue(0)]
    public long localPlayerID;

    /// <summary>
    /// Passcode for future use.
    /// </summary>
    [ProtoMember(15, IsRequired = false)]
    [DefaultValue(null)]
    public string passCode;

    /// <summary>
    /// Like excludeFromAnalysis, this flag is stored only when true.
    /// </summary>
    [ProtoMember(16, IsRequired = false)]
    [DefaultValue(false)]
    public bool isShared;

  }

}
