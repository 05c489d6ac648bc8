/*
 * Declares a plain enum of adaptation kinds with no behaviour of its own; members get implicit
 * integer values from zero in declaration order.
 */
using UnityEngine;

namespace QuateVia.adaptation {
  public enum AdaptationType {
    /// <summary>
    /// UNDEFINED is first, so it equals 0 and is what an unassigned field or
    /// default(AdaptationType) holds.
    /// </summary>
    UNDEFINED,
    CategoryAdaptation,
    SentenceFormingAdaptation,
    GroupedSetsAdaptation,
    PseudoRandomAdaptation,
    PictureLocationGame,
    TempleGameAdaptation,
    FlashingWordsAdaptation,
    WritingMissingPartAdaptation,
    AuditoryDurationWritingAdaptation,
    FreestyleFormingAdaptation,
    AuditoryDurationAdaptation,
    SentenceAdaptation,
    RandomTestAdaptation,
    EkapeliAlkuWordAdaptation,
    EkapeliAlkuFluencyAdaptation,
    AuditoryDetection,
    LetterAdaptation,
    LetterSoundTestAdaptation,
    DimensionAdaptation,
    StoryAdaptation,
    WordFormingAdaptation,
    PictureMatchingAdaptation,
    MemorySpanTaskAdaptation,
    SpelEttDimensionAdaptation,
    SoundAssemblyAdaptation,
    MemoryGameAdaptation,
    StoryDemoAdaptation,
    JoinDemoAdaptation,
    GeneralDimensionAdaptation,
    /// <summary>
    /// Appending new members here keeps every existing member's integer value unchanged.
    /// </summary>
    VariableLengthLevelAdaptation
  }

}
