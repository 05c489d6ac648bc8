/*
 * Asks a number-sequence question and reports through a BoolDelegate whether the typed answer was
 * right. ShowParentalGate skips the question and reports true when a PlayerManager module exists
 * or the settings turn the gate off.
 */
using System;
using TMPro;
using UnityEngine;

namespace QuateVia.ui.menus
{
public class ParentalGate : BaseMenu
{
	public TMP_InputField inputField;
	public TextMeshProUGUI question;

	int answer;
	QuateVia.BoolDelegate listener;

    void Awake()
    {
        inputField.onSubmit.AddListener( (string text) =>
		{
			if(text.Length > 0 && !inputField.wasCanceled )
			{
				ApplyText();
			}
		});
    }

	internal override void OnShowMenu()
	{
		var firstNumber = UnityEngine.Random.Range(1, 90);
		// Three numbers two apart are shown and the next one is expected; for example, 10 gives
		// "10-12-14-" and answer 16.
		answer = firstNumber+3+3;

		question.text = String.Format("{0}-{1}-{2}-", firstNumber, firstNumber+2, firstNumber+4);
		inputField.text = string.Empty;
		if( !Game.IsMobile )
		{
			inputField.ActivateInputField();
		}
	}

	public void CancelDialog()
	{
		CloseMenu();
	}

	public void ApplyText()
	{
		int result = -1;
		// Unparsable text leaves result at 0, which never matches because answer is at least 7.
		int.TryParse(inputField.text, out result);

		// hide our UI so it doesnt get in way of the sign in flow
		CloseMenu();

		if( result == answer )
		{
			Debug.Log( "Correct" );
			listener( true );
		}
		else
		{
			Debug.Log( "Wrong" );
			listener( false );
		}
	}


	public static void ShowParentalGate(QuateVia.BoolDelegate ParentalGateResult)
	{
		PlayerManager playerManager = GameModule.FindModule<PlayerManager>();
		if(playerManager != null)
		{
			// Parent already logged in, lets not ask again.
			ParentalGateResult(true);
			return;
		}

		if(QuateVia.game.GameSettings.uiSettings.askForParentalGate)
		{
			GameObject menu = MenuManager.Instance.SwitchMenu("ParentalGate", null);
			var pgate = menu.GetComponent<ParentalGate> ();
			// The listener is set after SwitchMenu returns, and ApplyText calls it once an answer
			// is submitted.
			pgate.listener = ParentalGateResult;

		}
		else
		{
			ParentalGateResult(true);
		}
	}
}
}
