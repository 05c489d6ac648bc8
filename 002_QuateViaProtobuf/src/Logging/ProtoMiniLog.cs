namespace QuateVia.Protobuf.Logging {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoMiniLog {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string levelName;

    [ProtoMember(2, IsRequired = true)]
    public long startDate;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoMiniLogTrial> trials;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0f)]
    public float levelTime;
  }
}
