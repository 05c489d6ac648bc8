/*
 * A trial in a level's trials list, written inside the holder's field 33, listing the trial's
 * items.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisTrial : ProtoAnalysisEventHolder {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisTrialItem> trialItems;
  }
}
