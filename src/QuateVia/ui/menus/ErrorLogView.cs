/*
 * Mirrors Unity console logging into an on-screen menu in debug builds: each static log call
 * writes to the console, then AppendText opens the menu and clones a hidden text template per
 * message. The static instance, set in Awake and cleared in OnDestroy, links static callers to the
 * serialized fields.
 */
using QuateVia;
using System;
using TMPro;
using UnityEngine;

namespace QuateVia.ui.menus
{
	public class ErrorLogView : BaseMenu
	{
		[SerializeField] private Transform content;
		[SerializeField] private TMP_Text messageTextModel;

		private static ErrorLogView _instance;
		public static bool HasInstance => (_instance != null);

		void Awake()
		{
			_instance = this;

			// As this is a model we should never have it visible.
			messageTextModel.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			_instance = null;
		}

		internal override bool HandleESCPress()
		{
			QuitGame();
			return true;
		}

		static public void Open()
		{
			if (MenuManager.Instance.CanSwitchToMenu("ErrorLogView") == true)
			{
				MenuManager.Instance.SwitchMenu("ErrorLogView", null);
			}
		}

		static public void AppendText(string text)
		{
			if (Game.IsDebugBuild == false)
				return;
			
			// If no instance exists even after Open, the message stays console-only.
			Open();

			if (_instance == null)
			{
				return;
			}

			var message = Instantiate(_instance.messageTextModel, _instance.content);
			message.text = text;
			message.gameObject.SetActive(true);
		}

		static public void Log(string text, UnityEngine.Object context = null)
		{
			Debug.Log(text, context);

			AppendText(text);
		}

		static public void LogWarning(string text, UnityEngine.Object context = null)
		{
			Debug.LogWarning(text, context);

			// The colour tag tints only this entry, since each message gets its own text object.
			AppendText("<color=orange>" + text);
		}

		static public void LogError(string text, UnityEngine.Object context = null)
		{
			Debug.LogError(text, context);

			AppendText("<color=red>" + text);
		}

		static public void LogException(Exception ex, UnityEngine.Object context = null)
		{
			Debug.LogException(ex, context);

			// Only the exception message reaches the screen; the console gets the full exception.
			AppendText("<color=red>" + ex.Message);
		}

		public void QuitGame()
		{
			Application.Quit();
		}
	}
}
