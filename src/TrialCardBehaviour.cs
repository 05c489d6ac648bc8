/*
 * Base for in-game trial cards: finds and caches the trial game module, exposes its adaptation,
 * and allows use only in levels that permit cards and have no strict time-out.
 */
using UnityEngine;
using QuateVia.ingame;
using QuateVia.adaptation;

/**
 * Base class for cards used in trial level.
 */
public abstract class TrialCardBehaviour : BaseCardBehaviour {
	private BaseTrialGame _gameModule;
	public BaseTrialGame gameModule {
		get {
			// Looked up on first access and again whenever the cached module is null or destroyed.
			if (_gameModule == null) {
				_gameModule = GameModule.FindModule<BaseTrialGame> ();
			}
			return _gameModule;
		}
	}

    public AdaptationBase Adaptation {
        get {
            if (!gameModule) {
                return null;
            }
            return gameModule.adaptation;
        }
    }

	public override bool CanUse() {

        // Without a module, the card is refused before any level settings are read.
        if (gameModule == null || !gameModule.currentLevel.settings.AllowCards)
        {
            return false;
        }
        if (gameModule.currentLevel.settings.passSettings.strictLevelTimeOut)
        {
            return false;
        }

		return true;
	}

	public override CardCategory GetCategory()
	{
		return CardCategory.INGAME;
	}
}
