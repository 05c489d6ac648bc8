/*
 * Maps each AdaptationType value to the concrete class that implements it, as an extension method
 * on the enum. AdaptationBase.CreateAdaptationInstance calls it on the level's adaptation setting
 * and passes the returned Type to Activator.CreateInstance, so this switch decides which
 * adaptation runs a level. Nothing is instantiated here. A value with no case, including
 * UNDEFINED, throws instead of returning null.
 */
using System;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Finds a class for an adaptation type.
    /// </summary>
    public static class AdaptationFinder
    {
        /// <summary>
        /// Gets the adaptation class.
        /// </summary>
        /// <returns>The adaptation class.</returns>
        /// <param name="type">Type.</param>
        public static Type GetAdaptationClass(this AdaptationType type)
        {
            // Each case returns only the Type object. Activator.CreateInstance then needs a
            // parameterless constructor on that class, and the result is cast with "as
            // AdaptationBase". A mapped class that does not derive from AdaptationBase therefore
            // ends up as null there, with a logged warning rather than an exception.
            switch (type)
            {
                case AdaptationType.VariableLengthLevelAdaptation:
                    return typeof(VariableLengthLevelAdaptation);
                case AdaptationType.PseudoRandomAdaptation:
                    return typeof(PseudoRandomAdaptation);
                case AdaptationType.LetterSoundTestAdaptation:
                    return typeof(LetterSoundTestAdaptation);
                case AdaptationType.WordFormingAdaptation:
                    return typeof(WordFormingAdaptation);
                case AdaptationType.StoryAdaptation:
                    return typeof(StoryAdaptation);
                case AdaptationType.LetterAdaptation:
                    return typeof(LetterAdaptation);
                case AdaptationType.GroupedSetsAdaptation:
                    return typeof(GroupedSetsAdaptation);
                case AdaptationType.GeneralDimensionAdaptation:
                    // This case and the next use qualified names, so their classes live in the
                    // generaldimension and dimension sub-namespaces rather than directly in
                    // QuateVia.adaptation.
                    return typeof(generaldimension.GeneralDimensionAdaptation);
                case AdaptationType.DimensionAdaptation:
                    return typeof(dimension.DimensionAdaptation);
                case AdaptationType.JoinDemoAdaptation:
                    return typeof(JoinDemoAdaptation);
                case AdaptationType.StoryDemoAdaptation:
                    return typeof(StoryDemoAdaptation);
                case AdaptationType.AuditoryDetection:
                    return typeof(AuditoryDetectionAdaptation);
                case AdaptationType.MemorySpanTaskAdaptation:
                    return typeof(MemorySpanTaskAdaptation);
                case AdaptationType.SentenceFormingAdaptation:
                    return typeof(SentenceFormingAdaptation);
                case AdaptationType.CategoryAdaptation:
                    return typeof(CategoryAdaptation);
                case AdaptationType.EkapeliAlkuWordAdaptation:
                    return typeof(EkapeliAlkuWordAdaptation);
                case AdaptationType.EkapeliAlkuFluencyAdaptation:
                    return typeof(EkapeliAlkuFluencyAdaptation);
                case AdaptationType.RandomTestAdaptation:
                    return typeof(RandomTestAdaptation);
                case AdaptationType.SentenceAdaptation:
                    return typeof(SentenceAdaptation);
                case AdaptationType.PictureMatchingAdaptation:
                    return typeof(PictureMatchingAdaptation);
                case AdaptationType.AuditoryDurationAdaptation:
                    return typeof(AuditoryDurationAdaptation);
                case AdaptationType.FreestyleFormingAdaptation:
                    return typeof(FreestyleFormingAdaptation);
                case AdaptationType.AuditoryDurationWritingAdaptation:
                    return typeof(AuditoryDurationWritingAdaptation);
                // The enum name and the class name differ here: PictureLocationGame maps to
                // PictureLocationGameAdaptation, so search by class name when renaming.
                case AdaptationType.PictureLocationGame:
                    return typeof(PictureLocationGameAdaptation);
                case AdaptationType.TempleGameAdaptation:
                    return typeof(TempleGameAdaptation);
                case AdaptationType.WritingMissingPartAdaptation:
                    return typeof(WritingMissingPartAdaptation);
                case AdaptationType.FlashingWordsAdaptation:
                    return typeof(FlashingWordsAdaptation);
                // The names differ here too: SpelEttDimensionAdaptation maps to SpelEttAdaptation,
                // without the Dimension part.
                case AdaptationType.SpelEttDimensionAdaptation:
                    return typeof(SpelEttAdaptation);
                case AdaptationType.SoundAssemblyAdaptation:
                    return typeof(SoundAssemblyAdaptation);
                case AdaptationType.MemoryGameAdaptation:
                    return typeof(MemoryGameAdaptation);
            }

            // This is reached only when no case matched. UNDEFINED gets an
            // InvalidOperationException, kept separate from the NotSupportedException thrown for
            // enum values that simply have no mapping.
            if (type == AdaptationType.UNDEFINED)
                throw new InvalidOperationException("Cannot instantiate UNDEFINED adaptation");

            // Any enum value added without a case lands here. CreateAdaptationInstance has no
            // try/catch around this call, so the exception leaves it rather than producing a null
            // adaptation.
            throw new NotSupportedException("Unknown adaptation " + type);
        }
    }
}
