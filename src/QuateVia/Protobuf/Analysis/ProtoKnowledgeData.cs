/*
 * A protobuf-net message: an item name, left out when null, and an always-written knowledge
 * percentage.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoKnowledgeData {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string itemName;

    [ProtoMember(2, IsRequired = true)]
    public float knowledgePercent;
  }
}
