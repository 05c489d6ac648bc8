/*
 * Protobuf-net contract for one shop's progress: its name, an integer progress value and a list of
 * card prefab IDs.
 */
namespace QuateVia.Protobuf {
  using System.Collections.Generic;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoShopProgress {

    /// <summary>
    /// Name of the shop
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public string shopName;

    [ProtoMember(2, IsRequired = true)]
    public int shopProgress;

    [ProtoMember(3, IsRequired = true)]
    public List<int> cardPrefabIDs;
  }
}
