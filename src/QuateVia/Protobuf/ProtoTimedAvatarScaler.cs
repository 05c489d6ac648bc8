/*
 * Protobuf-net contract for a timed scaling of one avatar body part: a start time, a duration in
 * minutes and a target scale multiplier.
 */
namespace QuateVia.Protobuf {
  using ProtoBuf;
  using QuateVia.Protobuf.GameObject;

  [ProtoContract]
  public class ProtoTimedAvatarScaler {

    /// <summary>
    /// Unlike the long timestamps in the other contracts, this start time is a float.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public float startTimeStamp;

    [ProtoMember(2, IsRequired = true)]
    public float durationInMinutes;

    [ProtoMember(3, IsRequired = true)]
    public ProtoVector3 targetScaleMul;

    [ProtoMember(4, IsRequired = true)]
    public byte avatarBodyPart;
  }
}
