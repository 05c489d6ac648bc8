/*
 * One item shown in a trial; isTarget is required, so false is written rather than left out.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisTrialItem {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string name;

    [ProtoMember(2, IsRequired = true)]
    public bool isTarget;
  }
}
