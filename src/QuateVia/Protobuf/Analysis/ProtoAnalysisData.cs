namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;
  using QuateVia.Protobuf.Logging;

  /// <summary>
  /// A player's analysis totals, knowledge and logs, saved through SaveDataSerializer.
  /// </summary>
  [ProtoContract]
  public class ProtoAnalysisData {

    [ProtoMember(1, IsRequired = true)]
    public long playerID;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(0)]
    public long totalTrialTime;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(0)]
    public long totalLevelTime;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0)]
    public long totalGameTime;

    /// <summary>
    /// Keyed by module name; an empty map is not written and may load as null.
    /// </summary>
    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, ProtoModuleTime> moduleTimes;

    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, ProtoItemKnowledge> itemKnowledge;

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(null)]
    public Dictionary<string, ProtoItemDistractorKnowledge> itemDistractorKnowledge;

    [ProtoMember(8, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoDimensionAdaptationState> dimensionAdaptationStates;

    [ProtoMember(9, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoMiniLog> miniLogs;

    [ProtoMember(10, IsRequired = false)]
    [DefaultValue(0)]
    public long totalTrialSelectableTime;
  }
}
