/*
 * A protobuf-net message holding one player's ID, which is always written, and that player's list
 * of level logs.
 */
namespace QuateVia.Protobuf.Logging {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoMiniLogArchive {

    [ProtoMember(1, IsRequired = true)]
    public long playerID;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoMiniLog> miniLogs;
  }
}
