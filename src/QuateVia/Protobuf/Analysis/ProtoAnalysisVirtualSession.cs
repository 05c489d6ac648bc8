/*
 * Written inside the holder's field 31; holds its levels and a separate list of level timestamps,
 * both left out when null or empty.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisVirtualSession : ProtoAnalysisEventHolder {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisLevel> levels;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public List<long> levelTimeStamps;
  }
}
