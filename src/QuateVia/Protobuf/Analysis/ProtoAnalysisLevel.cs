/*
 * A level entry held in a virtual session's levels list. Its fields are written inside the
 * holder's field 32, so its own numbers 1 to 8 do not clash with the holder's 1 to 3.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisLevel : ProtoAnalysisEventHolder {

    /// <summary>
    /// Required, so it is written even when 0.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public int logVersion;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public string levelName;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public string templateName;

    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(null)]
    public string moduleName;

    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisTrial> trials;

    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(0)]
    public int levelIntention;

    [ProtoMember(7, IsRequired = false)]
    [DefaultValue(0)]
    public int analysisMethod;

    [ProtoMember(8, IsRequired = false)]
    [DefaultValue(null)]
    public string analysisType;
  }
}
