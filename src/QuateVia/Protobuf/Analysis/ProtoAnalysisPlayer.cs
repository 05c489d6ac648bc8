/*
 * Root of a tree: player, then sessions, then virtual sessions, then levels, then trials.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// The root of an analysis file written by AnalysisToolSerializer.
  /// </summary>
  [ProtoContract]
  public class ProtoAnalysisPlayer {

    [ProtoMember(1, IsRequired = true)]
    public long playerID;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public string researchCode;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisSession> sessions;

    /// <summary>
    /// False is the default, so this field is written only when true, and a file without it loads
    /// as false.
    /// </summary>
    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(false)]
    public bool excludeFromAnalysis;
  }
}
