/*
 * Ends every memory-game trial as correct on first try, adding one to the correct-click count
 * before the base ending runs.
 */
using QuateVia.game;

namespace QuateVia.ingame.memorygame
{
    public class MemoryGameTrialBehaviour : BaseTrialBehaviour
    {
        protected internal override void EndTrial()
        {
            baseModule.trialResult = TrialResult.CorrectOnFirst;
            baseModule.correctAnswerClickedTimesOnTrial = baseModule.correctAnswerClickedTimesOnTrial + 1;
            
            base.EndTrial();
        }
    }
}
