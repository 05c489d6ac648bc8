/*
 * A protobuf-net record of one level played: its name, start date, trials and level time. The Get
 * methods add up the trial fields again on each call rather than storing totals.
 */
namespace QuateVia.Protobuf.Logging {
  using System.Collections.Generic;
  using System.ComponentModel;
  using ProtoBuf;

  [ProtoContract]
  public class ProtoMiniLog {

    [ProtoMember(1, IsRequired = false)]
    [DefaultValue(null)]
    public string levelName;

    [ProtoMember(2, IsRequired = true)]
    public long startDate;

    /// <summary>
    /// Starts as an empty list, so the sums below give 0 for a log with no trials.
    /// </summary>
    [ProtoMember(3, IsRequired = false)]
    [DefaultValue(null)]
    public List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>();

    /// <summary>
    /// Left out of the output when it equals the default 0.
    /// </summary>
    [ProtoMember(4, IsRequired = false)]
    [DefaultValue(0f)]
    public float levelTime;

    /// <summary>
    /// Counts the trials whose answer was marked correct.
    /// </summary>
    public int GetCorrectTrialCount() {
      int count = 0;
      foreach (ProtoMiniLogTrial trial in trials) {
        if (trial.answerWasCorrect)
          count++;
      }
      return count;
    }

    /// <summary>
    /// Sum of the trials' times, in seconds.
    /// </summary>
    public float GetTotalTrialTime() {
      float total = 0f;
      foreach (ProtoMiniLogTrial trial in trials)
        total += trial.trialTime;
      return total;
    }

    public float GetTotalTrialSelectableTime() {
      float total = 0f;
      foreach (ProtoMiniLogTrial trial in trials)
        total += trial.trialSelectableTime;
      return total;
    }

    /// <summary>
    /// The level's time in seconds, pauses and all, as MiniLog.EndLevel sets it.
    /// </summary>
    public float GetLevelTime() {
      return levelTime;
    }
  }
}
