namespace QuateVia.ingame
{
    using UnityEngine;
    using QuateVia.levels;

    /**
     * This component is not used in build games.
     * This component is meant for debugging purposes. It enables an easy way to test the effects of
     * different feedback settings containing a predetermined set of settings
     * */
    public class FeedbackTestSettings : MonoBehaviour
    {
        // ============================= //
        //         Editor Inputs         //
        // ============================= //
        public TestLevel testLevel = TestLevel.ForceCorrectRepeat;

        // ============================= //
        //         Public Methods        //
        // ============================= //

        internal void ApplySettings(GameLevel level)
        {
            // UseDefaultFeedback leaves the level's module settings exactly as loaded, and nothing
            // is logged.
            if (this.testLevel == TestLevel.UseDefaultFeedback)
                return;

            Debug.Log("<color=yellow>Using test feedback settings:" + this.testLevel + "</color>");

            // Every case writes the same three parameters, so whichever mode is picked, all three
            // values come from this table and none are mixed in from the level. A TestLevel value
            // without a case here is still logged above but changes nothing.
            switch (this.testLevel)
            {
                // This is the only mode that sets correct-answer feedback to NoFeedback; every
                // other mode uses ShowCorrect.
                case TestLevel.NoFeedback:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                // The Repeat and NoRepeat variants of each mode differ only in
                // RepeatSoundAfterWrong.
                case TestLevel.ShowCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ShowCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                // Wrong answers use ForceCorrect here. This mode is also the field's default, so a
                // newly added component applies it unless another mode is chosen.
                case TestLevel.ForceCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ForceCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                // Wrong answers use DisableAnswer here, which is what the "no wrong answers
                // allowed" note on the enum refers to.
                case TestLevel.AllCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.AllCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
            }
        }


        // ============================= //
        //         Internal Types        //
        // ============================= //

        public enum TestLevel
        {
            /// <summary>
            /// Unity stores the selected enum in the scene or prefab by its number, so renumbering
            /// these values changes which mode an existing component uses. The numbers do not
            /// follow the order of the cases above.
            /// </summary>
            UseDefaultFeedback = -1,
            NoFeedback = 0,         // Nothing happens after answering, next trial shown immediately
            ShowCorrectRepeat = 1,  // Correct answer shown and sound plays. Next trial immediately
            ForceCorrectRepeat = 2, // Answer must be clicked twice. First feedback shows correct answer, only second one ends trial
            ShowCorrectNoRepeat = 3,// Wrong answer shows correct answer and sound once
            /// <summary>
            /// Same as ForceCorrectRepeat, but the sound is not repeated after a wrong answer.
            /// </summary>
            ForceCorrectNoRepeat = 4,
            AllCorrectRepeat = 5,   // No wrong answers allowed. Correct answer shown and sound plays. Next trial immediately
            AllCorrectNoRepeat = 6, // No wrong answers allowed. Correct answer once and sound
        }
    }
}
