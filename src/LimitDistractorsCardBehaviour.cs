/*
 * When the level starts, sets the adaptation's distractor cap to maxDistractors, which is 3 by
 * default.
 */
using UnityEngine;

public class LimitDistractorsCardBehaviour : BaseLevelCardBehaviour {
	
	public int maxDistractors = 3;


	override protected System.Action LevelStartedAction()
	{
		return () => {
			QuateVia.ingame.GameHandler.Instance.adaptation.MaxDistractors = maxDistractors;
		};
	}
}
