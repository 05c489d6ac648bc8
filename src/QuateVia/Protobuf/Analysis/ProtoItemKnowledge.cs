/*
 * Per-item knowledge, kept in ProtoAnalysisData.itemKnowledge; every field is optional, so zero or
 * null values are not written and load back as those defaults.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoItemKnowledge {

    /// <summary>
    /// Used by protobuf-net when loading; the other constructor sets only the name.
    /// </summary>
    public ProtoItemKnowledge() {}

    public ProtoItemKnowledge(string itemName) {
      this.itemName = itemName;
    }

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string itemName;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(0f)]
    public float itemKnowledge;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(0)]
    public int shownCount;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0)]
    public int distractorsCount;

    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(0)]
    public long learnedTimeStamp;
  }
}
