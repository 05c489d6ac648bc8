namespace QuateVia.adaptation {
  /// <summary>
  /// An item counts as target only while the shared globalOrder equals its correctOrder, so which
  /// item is correct changes as globalOrder advances.
  /// </summary>
  public class TrialItemWithOrder : TrialItem {
    public static int
        globalOrder = 0; // this must be increased every time one of these is used
    public int correctOrder = -1; // < 0 means isTarget is false

    public TrialItemWithOrder(TrialItem other)
      : base(other.name, other.RichText, other.Image) {
      ItemSounds = other.ItemSounds;
      SetShowItemBackground(other.GetShowItemBackground());
      itemType = other.itemType;
      SoundFolder = other.SoundFolder;
      canClick = other.canClick;
      logicalPosition = other.logicalPosition;
      presetSoundName = other.presetSoundName;
    }

    /// <summary>
    /// A negative correctOrder can never match while globalOrder stays at zero or above.
    /// </summary>
    public override bool isTarget { get { return globalOrder == correctOrder; } }
  }
}
