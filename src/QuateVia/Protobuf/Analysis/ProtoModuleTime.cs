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

    /// <summary>
    /// The module's time; the callers key the map by module name.
    /// </summary>
    public static explicit operator long(ProtoModuleTime moduleTime) {
      return moduleTime.totalModuleTime;
    }

    public static explicit operator ProtoModuleTime(long totalModuleTime) {
      ProtoModuleTime moduleTime = new ProtoModuleTime();
      moduleTime.totalModuleTime = totalModuleTime;
      return moduleTime;
    }
  }
}
