/*
 * Bundles how levels are picked: the selector type, the level and assessment stream names, how
 * often assessments repeat, looping and the chooser object. The parameterless constructor leaves
 * every field at its default, including a null levelChooser.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.levelchooser;

namespace QuateVia.levels
{
    public class LevelSelectionSettings
    {
        public LevelSelectorType levelSelector;
        public int streamAdvanceRequirement { get; internal set; }
        public bool showAdventureMapAd { get; internal set; }
        
        public string levelStreamName;
        public string assessmentStreamName;
        public int repeatAssessmentAfterLevels;
        public bool loopLevels;
        public LevelChooser levelChooser;

        public LevelSelectionSettings() { }
        
        public LevelSelectionSettings(LevelSelectorType levelSelectorType, string levelStream = null, string assessmentStream = null, int repeatAssessmentAfterLevels = 0, bool loopLevels = false, 
            LevelChooser levelChooser = null)
        {
            this.levelSelector = levelSelectorType;
            this.levelStreamName = levelStream;
            this.assessmentStreamName = assessmentStream;
            this.repeatAssessmentAfterLevels = repeatAssessmentAfterLevels;
            this.loopLevels = loopLevels;
            // The full constructor sets the advance requirement to zero and turns the map ad off,
            // and only internal setters can change them later.
            streamAdvanceRequirement = 0;
            showAdventureMapAd = false; // NOTE: This is disabled always.
            this.levelChooser = levelChooser;
            // A null chooser argument falls back to a new DefaultLevelChooser, so this constructor
            // never leaves levelChooser null.
            if (this.levelChooser == null)
                this.levelChooser = new DefaultLevelChooser();
        }
    }
}
