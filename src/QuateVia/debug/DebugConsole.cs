/*
 * Runs the on-screen console. Each submitted line is echoed in green into a StringBuilder and
 * passed to ConsoleCommands.ParseCommand, and the result is appended. The history is trimmed to
 * whole lines under maxLength before being shown in the Text component. Submit handles the enter
 * key and sets a two-frame reset counter that LateUpdate counts down; LateUpdate also handles Tab
 * completion.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using QuateVia;
using QuateVia.playerselector;
using QuateVia.player;
using QuateVia.user;

namespace QuateVia.debug
{

	public class DebugConsole : MonoBehaviour
	{
		private const string userTypeStart="<color=\"green\">";
		private const string userTypeEnd="</color>";
		private const string typeMarker="> ";
		private const string unknownError="<color=\"red\">Unknown command</color>";
		public static DebugConsole instance = null;

		public ScrollRect scrollRect;
		public InputField inputField;
		public Text text;

		private int reset = 0;

		private StringBuilder sb = new StringBuilder();

		private ConsoleCommands consoleCommands;	

		private int maxLength = 5000;

		void Awake()
		{
			instance = this;
			// The exit command destroys this object's parent, which removes the console and leads
			// OnDestroy to clear instance.
			consoleCommands = new ConsoleCommands (delegate() {
				Destroy (gameObject.transform.parent.gameObject);
			});
			sb.AppendLine (text.text);
		}

		void OnEnable()
		{
			if (!Game.IsMobile)
				StartCoroutine (ActivateInput ());
		}

		/// <summary>
		/// Waits two frames before focusing the input field.
		/// </summary>
		System.Collections.IEnumerator ActivateInput()
		{
			yield return null;
			yield return null;
			inputField.ActivateInputField ();
		}

		void OnDestroy()
		{
			instance = null;
		}

		public void Submit() 
		{

			// Ignores the call while the EventSystem is in the middle of a selection, and acts
			// only when Submit was pressed this frame.
			if (EventSystem.current.alreadySelecting)
				return;
			
			if (Input.GetButtonDown("Submit")) 
			{ 
				HandleInput();
				reset = 2;
			}
		}

		void HandleInput() 
		{
			Input.ResetInputAxes ();
			//Return if the user doesn't submit anything.
			if(String.IsNullOrEmpty(inputField.text.Trim())) 
			{
				return;
			}

			sb.Append("\n");
			sb.Append(userTypeStart);
			sb.Append(typeMarker);
			string commandLine = inputField.text;
			sb.Append(commandLine);
			sb.Append(userTypeEnd);

			string result = consoleCommands.ParseCommand (commandLine);
			if (!string.IsNullOrEmpty (result)) 
			{
				sb.Append("\n");
				sb.Append(result);
			}

			//Limit string builder console length to max length
			if(sb.Length > maxLength) 
			{
				// Example: at 5200 characters, 200 must go. The cut runs through the first newline
				// at or after index 200, so only whole lines are removed; if there is no newline,
				// IndexOf returns -1 and nothing is removed.
				int amountOfCharactersToRemove = sb.Length - maxLength;
				string sbstr = sb.ToString();
				/*
				 * IndexOf http://stackoverflow.com/a/2520930
				 * 1) Find first newline starting from the first char that is not getting removed 
				 * 2) Remove until (including) the newline
				 */
				int newLineIndex = sbstr.IndexOf('\n', amountOfCharactersToRemove);
				sb.Remove(0, newLineIndex + 1);
			}

			text.text = sb.ToString();
		}

		void LateUpdate () {
			if(reset > 0) {
				// Submit sets reset to 2, so the field is cleared, refocused and scrolled to the
				// bottom on the second LateUpdate after submission.
				if(--reset == 0) {
					inputField.text=String.Empty;
					inputField.ActivateInputField();
					inputField.Select();
					this.scrollRect.verticalNormalizedPosition=0;
					inputField.text=String.Empty;
					inputField.textComponent.text=String.Empty;
					return;
				}
			}

			if (Input.GetKeyDown (KeyCode.Tab)) {
				//Use here so that this won't applied when pressing tab on Editbox
				Input.ResetInputAxes(); 
				// A null result, meaning no command matched, leaves the field as it was.
				string autoResult = consoleCommands.AutoCompleteCommand (inputField.text);
				if (autoResult != null) {
					inputField.text = autoResult;
					//http://answers.unity3d.com/questions/1122361/click-on-inputfield-and-move-to-the-end.html
					inputField.MoveTextEnd (false);
				}
			}
		}
	}
}
