namespace QuateVia.Protobuf.Analysis {
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// A struct: the serializer reads it into a copy and never creates it from null.
  /// </summary>
  [ProtoContract]
  public struct ProtoModuleTime {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string moduleName;

    [ProtoMember(2, IsRequired = true)]
    public long totalModuleTime;
  }
}
