/*
 * One timestamped log event: eventType is a plain number, and eventParameters is a string map that
 * is left out when null or empty.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisLogEvent {

    [ProtoMember(1, IsRequired = true)]
    public long timeStamp;

    [ProtoMember(2, IsRequired = true)]
    public int eventType;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, string> eventParameters;
  }
}
