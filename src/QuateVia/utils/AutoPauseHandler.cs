/*
 * Counts unscaled idle time while the game is unpaused and the current module allows it, then
 * pauses with the AutoPause cause and shows a pause canvas. Any key or the test robot resets the
 * count and lifts only an auto pause. The module is looked up again on each scene start.
 */
using UnityEngine;
using QuateVia.player;
using QuateVia.game;
using TMPro;

namespace QuateVia.utils
{
	/// <summary>
	/// Pauses game when idle. Monitors activity and shows a pause canvas when necessary.
	/// </summary>
	[DisallowMultipleComponent]
	public class AutoPauseHandler : MonoBehaviour
	{
		private float elapsedIdleTime;
		private GameObject pauseCanvas;
		private GameModule module;

		void Start()
		{
			Game.Instance.SceneStartedEvent += OnSceneStarted;
			// Looks up the module for the scene already running at Start, without waiting for the
			// event.
			OnSceneStarted(null);
		}

		void OnSceneStarted(string moduleName)
		{
			module = GameModule.FindModule();
			elapsedIdleTime = 0;
		}

		void Update()
		{
			if( Game.Exited || Ekapeli.EkapeliInstance == null || PlayerHandler.CurrentPlayer == null )
				return;

			if( Input.anyKey || Ekapeli.EkapeliInstance.testRobotActive )
			{
				elapsedIdleTime = 0;
				// Pauses with another cause are left alone, so input does not cancel them.
				if( Game.Paused && Game.Instance.pauseCause == PauseCause.AutoPause )
				{
					Game.SetPaused(false, PauseCause.AutoPause);
					if( pauseCanvas != null )
					{
						Destroy( pauseCanvas );
						pauseCanvas = null;
					}
				}
			}
			else if( !Game.Paused && module != null && module.CanAutoPause)
			{
				elapsedIdleTime += Time.unscaledDeltaTime; // we want the time when game was not paused
				if( elapsedIdleTime > GameSettings.generalSettings.autoPauseSeconds )
				{
					Game.SetPaused(true, PauseCause.AutoPause);
					pauseCanvas = Instantiate(Resources.Load("GUI/PauseCanvas")) as GameObject;
					var text = pauseCanvas.GetComponentInChildren<TMP_Text>();
					if (text != null)
					{
						text.alignment = TextAlignmentOptions.Center;
					}
				}
			}
		}

		public static void CreateInstance()
		{
			Game.PersistentObject.AddComponent<AutoPauseHandler>();
		}
	}
}
