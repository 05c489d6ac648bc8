namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoItemDistractorKnowledge {

    /// <summary>
    /// protobuf-net needs this parameterless constructor to create instances when loading.
    /// </summary>
    public ProtoItemDistractorKnowledge() {}

    public ProtoItemDistractorKnowledge(string itemName) {
      this.itemName = itemName;
    }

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
    /// <summary>
    /// An empty map is not written; loading reads into this one, so it is never null.
    /// </summary>
    public Dictionary<string, ProtoDistractorData> distractorData = new Dictionary<string, ProtoDistractorData>();

    /// <summary>
    /// True once the item has been seen in a trial, as target or as distractor.
    /// </summary>
    public bool HasData() {
      return timesAppearedAsTarget > 0 || timesAppearedAsDistractorInAllTrials > 0;
    }
  }
}
