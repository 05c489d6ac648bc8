namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// Abstract: the analysis tool writes each holder with its subtype's wrapper field (31 to 33)
  /// first, and reading a holder with no wrapper fails.
  /// </summary>
  [ProtoContract]
  [ProtoInclude(31, typeof(ProtoAnalysisVirtualSession))]
  [ProtoInclude(32, typeof(ProtoAnalysisLevel))]
  [ProtoInclude(33, typeof(ProtoAnalysisTrial))]
  public abstract class ProtoAnalysisEventHolder {

    [ProtoMember(1, IsRequired = true)]
    public long timeStamp;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisLogEvent> logEvents;

    [ProtoMember(3, IsRequired = true)]
    public long endTimeStamp;
  }
}
