namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoItemDistractorKnowledge {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string itemName;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(0)]
    public int timesAppearedAsTarget;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(0)]
    public int timesCorrectAsTarget;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0)]
    public int timesAppearedAsDistractorInAllTrials;

    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(0)]
    public int timesWronglySelectedAsDistractor;

    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(0)]
    public int timesAppearedAsDistractorInCorrectTrial;

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, ProtoDistractorData> distractorData;
  }
}
