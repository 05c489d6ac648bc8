/*
 * Protobuf-net contract for a named player group that has a required long group ID, an optional
 * list of player IDs and a shared flag.
 */
namespace QuateVia.Protobuf.Player {
  using System.ComponentModel;
  using System.Collections.Generic;

  using ProtoBuf;

  [ProtoContract]
  public class ProtoPlayerGroup {

    [ProtoMember(1, IsRequired = true)]
    public string groupName;

    /// <summary>
    /// With a null default and no initializer, this list stays null when no IDs were stored, so
    /// callers must check before iterating.
    /// </summary>
    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public List<long> playerIDs;

    [ProtoMember(3, IsRequired = true)]
    public long groupID;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(false)]
    public bool isShared;
  }
}
