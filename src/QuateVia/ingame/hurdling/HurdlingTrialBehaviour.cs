/*
 * Ends each trial: during a race trial it calls PrepareFinishLine when no trials remain, and
 * otherwise resumes running and requests the next trial. The trial is always marked finished.
 */
using QuateVia.adaptation;
using QuateVia.game;

namespace QuateVia.ingame.hurdling
{
    public class HurdlingTrialBehaviour : BaseTrialBehaviour
    {
        private HurdlingGame gameModule;

        protected override void Awake()
        {
            base.Awake();

            gameModule = baseModule as HurdlingGame;
        }

        protected override void TrialFinished(float timeBetweenTrials = 0f)
        {
            if (gameModule.raceState == HurdlingGame.RaceState.InTrial)
            {
                if (gameModule.trialCountBehaviour.GetTrialsLeft(true) <= 0)
                {
                    gameModule.PrepareFinishLine();
                }
                else
                {
                    gameModule.raceState = HurdlingGame.RaceState.Running;
                    gameModule.NeedToGenerateTrial = true;
                }
            }

            trialState = TrialState.Finished;
        }
    }
}
