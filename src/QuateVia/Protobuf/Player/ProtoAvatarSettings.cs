namespace QuateVia.Protobuf.Player {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// A member's type can change only while its wire type stays the same, as int and long both use
  /// varints.
  /// </summary>
  [ProtoContract]
  public class ProtoAvatarSettings {

    /// <summary>
    /// Ugly hack to make it possible to load an existing prototpe in an old save file, which saved the playerID as int instead of long.
    /// Long replaces int, but values are truncated to int.
    /// So this is to make sure our auto login'ish feature keeps working.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public long playerID;

    /// <summary>
    /// 0 is male and 1 is female.
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    public byte gender;

    /// <summary>
    /// protobuf-net runs the parameterless constructor first, so these initializers are the values
    /// an absent field keeps.
    /// </summary>
    [ProtoMember(3, IsRequired = true)]
    public int hairColorPrefabID = -1502751873; // brown

    [ProtoMember(4, IsRequired = true)]
    public int skinColor = -3102366;

    [ProtoMember(5, IsRequired = true)]
    public int clothesColorPrefabID = -1140426064; // blue

    [ProtoMember(6, IsRequired = true)]
    public int pantsColorPrefabID = -1140426064; // blue

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(null)]
    public List<int> equippedItems;

    // brown eyes
    [ProtoMember(8, IsRequired = false)]
    public int eyeColorPrefabID = -269896875;

    /// <summary>
    /// Optional bytes without initializers: 0 is not written and an absent value loads as 0.
    /// </summary>
    [ProtoMember(9, IsRequired = false)]
    public byte newAvatarHeadModel;

    [ProtoMember(10, IsRequired = false)]
    public byte newAvatarEarModel;

    [ProtoMember(11, IsRequired = false)]
    public byte newAvatarBrowModel;

    /// <summary>
    /// Prefab ID, shade.
    /// </summary>
    [ProtoMember(12, IsRequired = false)]
    public int newAvatarSkinColorPrefabID;

  }

}
