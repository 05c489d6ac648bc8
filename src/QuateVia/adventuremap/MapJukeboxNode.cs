/*
 * Map node that opens the jukebox menu unless the extra-activity restriction applies; it never
 * blocks the path and stores no node data.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
[DisallowMultipleComponent]
public class MapJukeboxNode : MapNodeState, IPathBlockingObject
{
	public override NodeType Type { get { return NodeType.JukeboxNode; } }

	public override bool PostponeLevelCreation ()
    {
		// Returns true while LimitExtraActivitiesHandler reports the player as restricted.
		return LimitExtraActivitiesHandler.QueryRestriction();
    }

	public void OpenJukebox()
	{
		if (LimitExtraActivitiesHandler.HandleRestriction())
		{
			return;
		}

		AdventureMapLevelSelector.Instance.EnableInputs = false;
		// Map input goes off at once, but the menu switch waits one frame and happens only if
		// MenuManager allows it.
		EventScheduler.Instance.ScheduleNextFrame( () =>
		{
			if(MenuManager.Instance.CanSwitchToMenu( "JukeboxMenu" ))
			{
				MenuManager.Instance.SwitchMenu("JukeboxMenu");
			}
		});
	}

	public bool BlocksPathUntilActivated()
	{
		return false;
	}

	public void UnblockPath()
	{
		
	}

	public override byte [] SerializeBytes()
    {
		return null;
    }

	public override void DeserializeBytes( byte [] bytes )
    {
		
    }
}
}
