/*
 * Abstract singleton base for the game's root component. It keeps static state shared across
 * instances: the lifecycle state, the instance, the time scale and a persistent object. Subclasses
 * fire its scene, quit and pause events through the protected Invoke methods. SetPaused changes
 * the instance's pause flag, notifies subscribers and then sets Time.timeScale to zero or back to
 * TimeScale. Setting Exited to true fires the quit event once and clears the instance and the
 * persistent object, after which Paused reports true and PersistentObject returns null.
 */
using UnityEngine;
using System;
using UnityEngine.Assertions;
using QuateVia;

namespace QuateVia
{
	[DisallowMultipleComponent]
	public abstract class Game : MonoBehaviour
	{
 		protected enum GameState { NONE, INITIALIZED, RUNNING, LOADING_MODULE, EXITED, Starting, Initializing };
 		/// <summary>
 		/// Static, so the lifecycle state is shared by every Game and survives scene loads;
 		/// IsLoadingNextModule and Exited both read it.
 		/// </summary>
 		protected static GameState gameState = GameState.NONE;
		
		public bool IsLoadingNextModule { get { return gameState == GameState.LOADING_MODULE; } }

		/// <summary>
		/// Read once, when the class is first initialized.
		/// </summary>
		private static int _processorCount = SystemInfo.processorCount;
		private static float _timeScale = 1.0f;
		
		public static int processorCount { get { return _processorCount; } }
		
		public static float TimeScale {
			get {
				return _timeScale;
			}
			protected set {
				_timeScale = value;
			}
		}

		protected static Game _instance;
		
		// Public
		
		public static Game Instance { get { return _instance; } }
		public static bool IsDebugBuild { get; set; }
		public static bool IsMobile { get; set; }
		
		public delegate void SceneStartedDelegate (string moduleName);
		private event SceneStartedDelegate _sceneStartedEvent;
		public event SceneStartedDelegate SceneStartedEvent
		{
			add 
			{
				_sceneStartedEvent = (SceneStartedDelegate)DelegateHelper.RegisterEvent( _sceneStartedEvent, value );
			}
			remove
			{
				_sceneStartedEvent -= value;
			}
		}
		protected void InvokeSceneStarted(string scene)
		{
			if (_sceneStartedEvent != null)
			{
				_sceneStartedEvent(scene);
			}
		}
		
		private event DefaultDelegate _sceneEndedEvent;
		public event DefaultDelegate SceneEndedEvent
		{
			add 
			{
				_sceneEndedEvent = (DefaultDelegate)DelegateHelper.RegisterEvent( _sceneEndedEvent, value );
			}
			remove
			{
				_sceneEndedEvent -= value;
			}
		}
		protected void InvokeSceneEnded()
		{
			if (_sceneEndedEvent != null)
			{
				_sceneEndedEvent();
			}
		}
		
		private event DefaultDelegate _quitEvent;
		public event DefaultDelegate QuitEvent
		{
			add 
			{
				_quitEvent = (DefaultDelegate)DelegateHelper.RegisterEvent( _quitEvent, value );
			}
			remove
			{
				_quitEvent -= value;
			}
		}
		protected void InvokeQuitEvent()
		{
			if (_quitEvent != null)
			{
				// A throwing handler is logged rather than propagated, so the Exited setter still
				// finishes its shutdown; handlers after the throwing one in the chain are not
				// invoked.
				try
				{
					_quitEvent();
				} catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		
		public delegate void PauseDelegate (bool pauseValue, PauseCause cause);
		private event PauseDelegate _pauseEvent;
		public event PauseDelegate PauseEvent
		{
			add 
			{
				_pauseEvent = (PauseDelegate)DelegateHelper.RegisterEvent( _pauseEvent, value );
			}
			remove
			{
				_pauseEvent -= value;
			}
		}
		protected void InvokePauseEvent()
		{
			if (_pauseEvent != null)
			{
				// On unpause, pauseCause still holds the cause of the last pause, because
				// SetPaused records it only when pausing.
				_pauseEvent(_paused, pauseCause);
			}
		}
		
		public PauseCause pauseCause { get; private set; }
		private bool _paused = false;
		public static bool Paused {
			get {
				// With no live instance, or after exit, the game reports itself paused.
				if (Exited || _instance == null)
					return true;
				return _instance._paused;
			}
		}
		public static void SetPaused(bool value, PauseCause cause = PauseCause.game)
		{
			if (Exited)
				return;
			
			if (Game.IsDebugBuild) {
				Debug.Log(String.Format("<color=orange>Pause</color> <color={0}>{1}</color>, cause: {2}, was <color={3}>{4}</color> ",
				    value ? "green" : "red", value, cause, _instance._paused ? "green" : "red", _instance._paused ));
			}
			// A repeated call with the same value does nothing, so neither the event nor the time
			// scale is touched.
			if (_instance._paused != value)
			{
				_instance._paused = value;
				if (value)
					_instance.pauseCause = cause;
				_instance.InvokePauseEvent ();
				
				if (_instance._paused)
				{
					// The event fires before the time scale changes, so handlers still see the old
					// Time.timeScale.
					Time.timeScale = 0.0f;
				} else 
				{
					// Restores the stored TimeScale rather than 1, so a custom time scale survives
					// a pause.
					Time.timeScale = TimeScale;
				}
			}
		}
		protected virtual void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus == _paused)
				return;
			
			if (pauseStatus)
			{
				SetPaused (true, PauseCause.system);
			} else if (pauseCause == PauseCause.system)
			{
				SetPaused (false, PauseCause.system);
			}
		}
		
		protected SceneName _currentSceneName;
		public SceneName CurrentSceneName
		{
			get
			{
				if (_currentSceneName != SceneName.none)
					return _currentSceneName;
				
				string sceneName = null;
				// The first loaded scene whose name parses as a SceneName wins and is cached;
				// Enum.Parse throws on unknown names, and the empty catch skips them.
				for (int i=0 ; i<UnityEngine.SceneManagement.SceneManager.sceneCount ; i++)
				{
					UnityEngine.SceneManagement.Scene sceneAt = UnityEngine.SceneManagement.SceneManager.GetSceneAt ( i );
					sceneName = sceneAt.name;
					
					try
					{
						_currentSceneName = (SceneName)System.Enum.Parse( typeof(SceneName), sceneName );
						return _currentSceneName;
					}
					catch{}
				}

				if (UnityEngine.SceneManagement.SceneManager.sceneCount == 1)
				{
					UnityEngine.SceneManagement.Scene activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
					Debug.LogError( activeScene.name + " does not have a SceneName value" );
				}
				else
					Debug.LogError( "None of the active scenes have a SceneName value - active scene is " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name );
					
				// none is not cached, so the next read searches and logs again.
				return SceneName.none;
			}
			protected set
			{
				_currentSceneName = value;
			}
		}
		public SceneName PreviousModule { get; protected set; } 
		public bool CurrentModuleIs(SceneName moduleType)
		{
			if (this.CurrentSceneName == moduleType)
				return true;
			
			// Fallback: a case-insensitive match of the enum name against the active scene's name.
			if (moduleType.ToString().Equals( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, StringComparison.OrdinalIgnoreCase ))
				return true;
			
			return false;
		}
		
		public abstract void ActivateModule (SceneName moduleType);
		public static bool Exited {
			get {
				return gameState == GameState.EXITED;
			}
			protected set {
				// Only the first switch to true acts; setting false is ignored, so exit cannot be
				// undone. The quit event fires while _instance is still set, before the state and
				// references are cleared.
				if (value && !Exited)
				{
					if (_instance != null)
						_instance.InvokeQuitEvent();
					
					if (Game.IsDebugBuild) { Debug.Log ("<b><color=#ff4444ff>Exiting game</color></b>"); }
					gameState = GameState.EXITED;
					_persistent = null;
					_instance = null;
				}
			}
		}
		
		protected ErrorLog errorLogger;
		
		public ErrorLog GetErrorLogger()
		{
			return this.errorLogger;
		}
		public string GetErrorLog(int limit)
		{
			return this.errorLogger.GetErrorLog(limit);
		}
		/// Persistent object, not destroyed on scene loads
		protected static GameObject _persistent;
		public static GameObject PersistentObject
		{
			get
			{
				if (Exited)
					return null;
				// Reuses an existing object named RuntimePersistent or creates one, then marks it
				// to survive scene loads.
				if (_persistent == null)
				{
					_persistent = GameObject.Find("RuntimePersistent");
					if (_persistent == null)
						_persistent = new GameObject ("RuntimePersistent");
					DontDestroyOnLoad (_persistent);
				}
				return _persistent;
			}
		}
		public static bool PersistentObjectExists()
		{
			// Unlike PersistentObject, this never creates the object.
			return _persistent != null;
		}
		
		/// <summary>
		/// Finds game object with a camera that has the tag "GUICamera" assigned and returns the camera
		/// component, if any exists.
		/// </summary>
		/// <returns>The camera with GUICamera tag.</returns>
		public static Camera GetGUICamera()
		{
			GameObject go = GameObject.FindGameObjectWithTag("GUICamera");
			if (go != null)
			{
				return go.GetComponent<Camera> ();
			}
			
			return null;
		}
	}
}
