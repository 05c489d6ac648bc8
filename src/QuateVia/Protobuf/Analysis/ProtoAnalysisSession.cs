/*
 * A session with its version numbers and virtual sessions; timeStamp, logVersion and versionCode
 * are required, so they are written even when zero.
 */
namespace QuateVia.Protobuf.Analysis {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoAnalysisSession {

    [ProtoMember(1, IsRequired = true)]
    public long timeStamp;

    [ProtoMember(2, IsRequired = true)]
    public int logVersion;

    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoAnalysisVirtualSession> virtualSessions;

    [ProtoMember(4, IsRequired = true)]
    public int versionCode;
  }
}
