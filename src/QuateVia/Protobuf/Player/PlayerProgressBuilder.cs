namespace QuateVia.Protobuf.Player {
  using System.Collections.Generic;
  using System.ComponentModel;

  using ProtoBuf;

  [ProtoContract]
  public class ProtoPlayerProgressSummary {

    /// <summary>
    /// Time since the start of the game in seconds
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public long totalPlayTime;


  }

  [ProtoContract]
  public class ProtoPlayerProgress {

    [ProtoMember(1, IsRequired = true)]
    public long playerID;
    [ProtoMember(2, IsRequired = true)]
    public int coinCount;
    [ProtoMember(3, IsRequired = true)]
    public long timeStamp;
    /// <summary>
    /// Even though it is required, an empty list is not written and may load as null.
    /// </summary>
    [ProtoMember(4, IsRequired = true)]
    public List<ProtoPlayerProgressData> progressData;

    /// <summary>
    /// so called "can pass" status is stored in this object
    /// </summary>
    [ProtoMember(5, IsRequired = false)]
    [DefaultValue(null)]
    public ProtoPlayedLevels playedLevels;

    [ProtoMember(6, IsRequired = false)]
    [DefaultValue(0)]
    public long graphoPoints;

  }

  [ProtoContract]
  public class ProtoPlayerProgressData {

    [ProtoMember(1, IsRequired = true)]
    public ushort progressID;


    /// <summary>
    /// basically ProgressDataType. If you add new types here, be extra careful to update the converters!
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    public byte dataType;

    /// <summary>
    /// Minimum total requirements for game data, achievements etc.
    /// </summary>
    [ProtoMember(3, IsRequired = true)]
    public byte[] bytes;
  }

  [ProtoContract]
  public class ProtoPlayedLevels {

    [ProtoMember(1, IsRequired = true)]
    public Dictionary<string, ProtoPlayedLevel> levels;
  }

  [ProtoContract]
  public class ProtoPlayedLevel {

    [ProtoMember(1, IsRequired = true)]
    public string levelName;

    /// <summary>
    /// Counts are shorts, so they cannot exceed 32767.
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    public short timesTried;

    [ProtoMember(3, IsRequired = true)]
    public short timesPassedOrSkipped;

    /// <summary>
    /// History data. Can be fetched from the server with a bit of effort.
    /// </summary>
    [ProtoMember(4, IsRequired = true)]
    public List<ProtoPlayedLevelResult> levelResults = new List<ProtoPlayedLevelResult>();
  }

  [ProtoContract]
  public class ProtoPlayedLevelResult {

    /// <summary>
    /// Argument order differs from the field order; protobuf-net does not use this constructor when
    /// loading.
    /// </summary>
    public ProtoPlayedLevelResult(short correct, short wrong, long time = -1) {
      this.correct = correct;
      this.wrong = wrong;
      this.timeStamp = time;

    }

    /// <summary>
    /// protobuf-net needs this parameterless constructor to create instances when loading.
    /// </summary>
    public ProtoPlayedLevelResult() {
    }

    [ProtoMember(1, IsRequired = true)]
    public long timeStamp;

    [ProtoMember(2, IsRequired = true)]
    public short correct;

    [ProtoMember(3, IsRequired = true)]
    public short wrong;

    /// <summary>
    /// Share of correct answers from 0 to 1; with no answers it returns 0 instead of dividing by
    /// zero. Example: 3 correct, 1 wrong gives 0.75.
    /// </summary>
    public float Percentage {
      get {
        // Two shorts are summed as int, so 32767 + 32767 does not overflow.
        int total = correct + wrong;
        if (total > 0)
          return (float)correct / (float)total;
        else
          return 0;
      }
    }
  }
}
