/*
 * Three counters for one distractor, kept as the values of
 * ProtoItemDistractorKnowledge.distractorData; each is left out of the output while it is 0.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoDistractorData {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(0)]
    public int timesWronglySelected;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(0)]
    public int timesAppearedInAllTrials;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(0)]
    public int timesAppearedInCorrectTrial;
  }
}
