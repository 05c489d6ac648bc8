/*
 * Serializable snapshot of a world: a required scene name, an optional seed, the object data held
 * as raw bytes, and a list of further scene names.
 */
namespace QuateVia.Protobuf.GameObject {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoWorldState
  {
    [ProtoMember(1, IsRequired = true)]
    public string sceneName;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(0)]
    public int randomSeed;

    [ProtoMember(3, IsRequired = false)]
    public byte[] gameObjectData;

    [ProtoMember(4, IsRequired = false)]
    public List<string> additionalScenes;
  }
}
