/*
 * Protobuf-net data contracts that describe a scene object for saving: its name, scene ID,
 * position, rotation, scale, active flag, parent ID and free-form extra strings or bytes. The
 * vector and quaternion types hold plain floats, so they can be serialized without engine types.
 * ProtoInclude tag 100 lets a ProtoDynamicPrefab be written and read back through a
 * ProtoGameObject reference, keeping its prefab path alongside the base fields.
 */
namespace QuateVia.Protobuf.GameObject {
  using System.Collections.Generic;

  using System.ComponentModel;

  using ProtoBuf;


  [ProtoContract]
  [ProtoInclude(100, typeof(ProtoDynamicPrefab))]
  public class ProtoGameObject {

		public ProtoGameObject() {}

    public ProtoGameObject(string name, int id, ProtoVector3 position, ProtoQuaternion rotation) {
      this.name = name;
      this.objectSceneID = id;
      this.position = position;
      this.rotation = rotation;
    }

    [ProtoMember(1, IsRequired = true)]
    public string name;

    [ProtoMember(2, IsRequired = true)]
    public int objectSceneID;

    [ProtoMember(3, IsRequired = true)]
    public ProtoVector3 position;

    [ProtoMember(4, IsRequired = false)]
    public ProtoQuaternion rotation;

    [ProtoMember(5, IsRequired = false)]
    public ProtoVector3 scale = new ProtoVector3(1f, 1f, 1f);

    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(true)]
    public bool isActive = true;

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(0)]
    public int parentGameObjectSceneID = 0;

    [ProtoMember(8, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, string> additionalDataStrings = null;

    [ProtoMember(9, IsRequired = false)]
    [DefaultValue(null)]
    public byte[] additionalDataBytes = null;

    public override string ToString() {
      // isActive, the parent ID and the extra data are left out of this text.
      return string.Format("{0}, {1}, {2}, {3}, {4}", name, objectSceneID, position, rotation, scale);

    }
  }

  [ProtoContract]
  public class ProtoVector3 {

    public ProtoVector3() {}

    public ProtoVector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    [ProtoMember(1)]
    public float x;

    [ProtoMember(2)]
    public float y;

    [ProtoMember(3)]
    public float z;

    public override string ToString() {
      return string.Format("({0},{1},{2})", x, y, z);
    }
  }

  [ProtoContract]
  public class ProtoQuaternion {

    public ProtoQuaternion () { }

    public ProtoQuaternion (float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    [ProtoMember(1)]
    public float x;

    [ProtoMember(2)]
    public float y;

    [ProtoMember(3)]
    public float z;

    [ProtoMember(4)]
    public float w;

    public override string ToString() {
      return string.Format("({0},{1},{2},{3})", x,y,z,w );
    }
  }

  /**
   * A GameObject created during play.
   *
   * This keeps track of the prefab asset, to be able to reproduce it upon
   * loading.
   *
   */
  [ProtoContract]
  public class ProtoDynamicPrefab : ProtoGameObject {

    public ProtoDynamicPrefab() {}

    /**
     * An asset name that can be loaded via Resources.Load
     *
     */
    [ProtoMember(1)]
    public string prefabAssetPath;
  }
}
