using UnityEngine;
using Localization;

namespace QuateVia.adventuremap
{
[DisallowMultipleComponent]
public class CustomPortalNode : MapNodeState
{
	[Header("Custom Portal Node"), SerializeField]
	SceneField targetMap;
	[SerializeField, Tooltip("If set, Target Map is ignored and player returns to the previous map instance.")]
	bool goBackToPreviousMap;
	[SerializeField, Space]
	AudioClip sound = null;

	public override NodeType Type { get { return NodeType.PortalNode; } }

	public override void OnActivate()
    {
        if(!AdventureMapLevelSelector.HasInstance)
        {
            Debug.LogError("Couldn't find adventure map level selector!?");
            return;
        }

		// This takes precedence, and targetMap is then not checked.
		if(goBackToPreviousMap)
		{
			AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position, sound);
			return;
		}

		if(string.IsNullOrEmpty(targetMap))
        {
            Debug.LogError("No target map set!");
            return;
        }

        // Only maps listed in mapScenes can be entered. Otherwise the portal only logs an error.
        if(AdventureMapLevelSelector.Instance.mapScenes.HasScene(targetMap))
        {
            AdventureMapLevelSelector.Instance.GotoMap(targetMap, transform.position, sound);
        }
        else
        {
            Debug.LogError("Target map scene "+targetMap+" is not available!");
        }
    }

	public override bool PostponeLevelCreation ()
    {
        // Always postpones, whatever the extra-activity restriction.
        return true;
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

/// <summary>
/// Add to some object on your scene.
/// Controls the extra activity restriction mechanic which blocks easy playing of the game.
///
/// If enabled periodically check whether the player has played too much and has
/// started doing extra activities to avoid actual learning. Play limit is defined in generalsettings.
///
/// We monitor the amount of time the player has actually learned and compare that
/// to time spent on doing other stuff. Once the player has spent a certain amount
/// of time on learning levels, they earn amount of extraActivityGrantedTime (defined in generalsettings).
///
/// Designed to be used in the TransitionScene.
/// </summary>
public class LimitExtraActivitiesHandler : MonoBehaviour
{
	/// <summary>
	/// Seconds of extra-activity credit left, loaded from player progress and saved back to it.
	/// </summary>
	float timeRemaining;

	void OnEnable()
	{
		// A limit of 0 or below, or having no player, switches the handler off.
		if( QuateVia.game.GameSettings.generalSettings.limitExtraActivitySecondsPerLevel <= 0f || 
			QuateVia.player.PlayerHandler.CurrentPlayer == null )
		{
			enabled = false;
			return;
		}
		timeRemaining = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(QuateVia.player.ProgressID.extraActivityTimeRemaining, 0f);
	}

	void OnDisable()
	{
		// Progress is not written while the game is exiting.
		if( QuateVia.Game.Exited )
			return;

		if(QuateVia.player.PlayerHandler.CurrentPlayer != null && QuateVia.player.PlayerHandler.CurrentPlayer.progress != null)
		{
			QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.extraActivityTimeRemaining, timeRemaining, QuateVia.player.DataChangeImportance.DoesNotTriggerSaveToServer);
		}
	}

	void Update()
	{
		if(QuateVia.Game.Paused)
			return;

		if( timeRemaining > 0f )
		{
			// Uses unscaled time, so Time.timeScale does not slow the countdown. Paused time is
			// skipped above.
			timeRemaining -= Time.unscaledDeltaTime;

			// The credit is stored as exactly 0 once, when it crosses zero. After that the
			// countdown is skipped because timeRemaining is no longer positive.
			if( timeRemaining <= 0f )
			{
				if( QuateVia.Game.IsDebugBuild )
					Debug.Log( "<color=orange> - Extra activity time is up, time to play levels!</color>" );

				// Limit reached, no credit left for extra activities.
				if(QuateVia.player.PlayerHandler.CurrentPlayer != null && QuateVia.player.PlayerHandler.CurrentPlayer.progress != null)
				{
					QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.extraActivityTimeRemaining, 0f, QuateVia.player.DataChangeImportance.DoesNotTriggerSaveToServer);
				}
			}
		}
	}

	internal static bool QueryRestriction()
	{
		if(QuateVia.player.PlayerHandler.CurrentPlayer == null || QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview == null)
		{
			// If we don't have the latest progression data yet, just pass the user forward.
			return false;
		}

		// Only limit the logged in players, local progress players can always play some games!
		if( !QuateVia.player.PlayerHandler.IsPlayerSelected )
			return false;

		// A limit of 0 or below turns off both ways of restricting.
		if( QuateVia.game.GameSettings.generalSettings.limitExtraActivitySecondsPerLevel > 0f )
		{
			// First way to limit the extra activities:
			// Player has some amount of extra activity "credit" or "extra playtime" left from the last level.
			// As long as the player has credit, they'll be able to take part in extra activities.
			//
			// When leaving the level he'll transfer to the extra activity state and subtract any
			// time spent doing activities from the credit. When the credit reaches zero, extra activities
			// are blocked until he earns more credit by playing levels.
			if( QuateVia.game.GameSettings.generalSettings.strictLimitExtraActivities )
			{
				float timeRemaining = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(QuateVia.player.ProgressID.extraActivityTimeRemaining, 0f);
				if( timeRemaining <= 0f )
				{
					return true;
				}
			}

			// Second way to limit activites:
			// Don't use time remaining directly to determine if player may play a game.
			// Instead check the total amount of time they've spent learning vs. overall. If they
			// spend too much time idling at activities and don't want to learn, they'll be restricted!
			else
			{
				// This is the second way to limit extra activities, don't use credit/timeremaining so strictly!
				// Instead only limit usage if
				// A) Overall playtime is sufficiently long (no desire to restrict if player hasn't played much)
				// B) Overall playtime is nearing the amount of time spent NOT taking part in levels
				//
				// Check A) How much time have we even spent.
				float playTime = QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview.totalLevelTime * 0.001f; // Milliseconds to seconds, how much we learned.
				float overallTime = QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview.totalPlayTime * 0.001f; // Milliseconds to seconds.
				
				if(overallTime > 60 * 20) // At least 20 minutes played before we take any action.
				{
					// This holds the share of time spent outside levels. For example, 1,800 s
					// overall with 1,080 s in levels gives 1 - 1080/1800 = 0.4, which is above
					// 0.35, so the player is blocked if no credit is left.
					float learningPercentage = 1f - (playTime / overallTime);
	
					// A) Actual restriction check now: is percentage higher than allowed.
					// Second check B) Has the player consumed their credit?
					// If extraActivityTimeRemaining > 0, they have some extra credit left to play activities.
					if(learningPercentage > 0.35f) // 35% of our game time was NOT spent on playing levels. Also, loading time and other similar issues are included in this.
					{
						float timeRemaining = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(QuateVia.player.ProgressID.extraActivityTimeRemaining, 0f);

						if(timeRemaining <= 0f)
						{
							return true;
						}
					}
				}

			}
		}	
		return false;
	}

	internal static bool HandleRestriction()
	{
		// Returns true when blocked so callers stop. The player sees the prefab or, if it is
		// missing, a message dialog.
		if(QueryRestriction())
		{
			GameObject tooMuchPlaytimePrefab = Resources.Load<GameObject>("GUI/PlaySomeLevelsFirst");
			
			if(tooMuchPlaytimePrefab == null)
			{
				MenuManager.Instance.ShowMessageDialog(null, Language.Get("needToPlayLevelBeforeAccess", "GraphoUnity"));
			}
			else
			{
				Instantiate( tooMuchPlaytimePrefab );
			}

			return true;
		}

		return false;
	}
}
