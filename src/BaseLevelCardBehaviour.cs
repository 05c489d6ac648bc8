using UnityEngine;

/// <summary>
/// This class handles cards that have an effect on a specific level when pressing 'Play'.
/// The card's effect is placed in LevelStartedAction().
/// </summary>
public abstract class BaseLevelCardBehaviour : BaseCardBehaviour {

	/// <summary>
	/// Only one level card action can be pending at a time; a second card is refused until the
	/// first action has been taken.
	/// </summary>
	public override bool CanUse ()
    {
        if (QuateVia.ingame.GameHandler.Instance.ActiveLevelCardAction != null)
        {
            return false;
        }
        return true;
    }

    public override bool Use()
    {
        if (!CanUse())
        {
            return false;
        }
        // The action is created now but only runs when the level starts.
        QuateVia.ingame.GameHandler.Instance.ActiveLevelCardAction = LevelStartedAction();
        ErrorLog.LogInfo("Used level card: " + gameObject.name);
        return true;
    }

    public override CardCategory GetCategory()
    {
        return CardCategory.MAP;
    }

    /// <summary>
    /// This action will run when the corresponding level starts.
    /// </summary>
    protected abstract System.Action LevelStartedAction();
}
