namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoDimensionAdaptationState {

    [ProtoMember(1, IsRequired = true)]
    public long date;

    [ProtoMember(2, IsRequired = true)]
    public long totalPlayTime;

    /// <summary>
    /// Written unpacked, one entry an element; a packed block also loads.
    /// </summary>
    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public short[] dimensions;
  }
}
