namespace QuateVia.Protobuf.Logging {
  using System.ComponentModel;
  using ProtoBuf;

  /// <summary>
  /// The answer flag and the three timings are always written, zero included.
  /// </summary>
  [ProtoContract]
  public class ProtoMiniLogTrial {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string target;

    [ProtoMember(2, IsRequired = false)]
    [DefaultValue(null)]
    public string answer;

    [ProtoMember(3, IsRequired = true)]
    public bool answerWasCorrect;

    [ProtoMember(4, IsRequired = true)]
    public float trialTime;

    [ProtoMember(5, IsRequired = true)]
    public float trialSelectableTime;

    [ProtoMember(6, IsRequired = true)]
    public float pauseTime;
  }
}
