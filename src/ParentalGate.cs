/*
 * Asks a number-sequence question and reports whether the typed answer completes it, through a
 * callback stored on the menu. ShowParentalGate calls the callback with true at once when a
 * PlayerManager module is found or the setting is off. Otherwise it switches to the "ParentalGate"
 * menu and stores the callback there. OnShowMenu builds the question, and submitting or ApplyText
 * closes the menu before calling back with the result.
 */
using UnityEngine;
using TMPro;
using QuateVia;
using QuateVia.ui;
using QuateVia.ui.menus;

public class ParentalGate : BaseMenu
{
    public TMP_InputField inputField;
    public TextMeshProUGUI question;

    private int answer;
    private BoolDelegate listener;

    private void Awake()
    {
        inputField.onSubmit.AddListener(text =>
        {
            // Empty or cancelled submits are ignored, so the menu stays open for another try.
            if (text.Length > 0 && !inputField.wasCanceled)
            {
                ApplyText();
            }
        });
    }

    internal override void OnShowMenu()
    {
        // Random.Range with ints excludes the maximum, so a is 1..89. The question shows a, a+2,
        // a+4, and the answer is the next step: a=10 shows "10-12-14-" and expects 16.
        int a = Random.Range(1, 90);
        answer = a + 6;
        question.text = a + "-" + (a + 2) + "-" + (a + 4) + "-";
        inputField.text = string.Empty;

        if (!Game.IsMobile) inputField.ActivateInputField();
    }

    public void CancelDialog()
    {
        CloseMenu();
    }

    public void ApplyText()
    {
        // When parsing fails, TryParse sets result to 0, which never equals an answer of at least
        // 7, so non-numeric input counts as wrong.
        int result = -1;
        int.TryParse(inputField.text, out result);

        // The menu is closed before the callback runs, so the callback can open another menu.
        CloseMenu();

        if (result == answer)
        {
            Debug.Log("Correct");
            listener(true);
        }
        else
        {
            Debug.Log("Wrong");
            listener(false);
        }
    }

    public static void ShowParentalGate(BoolDelegate ParentalGateResult)
    {
        PlayerManager PM = GameModule.FindModule<PlayerManager>();
        if (PM != null)
        {
            ParentalGateResult(true);
        }
        else if (QuateVia.game.GameSettings.uiSettings.askForParentalGate)
        {
            GameObject go = MenuManager.Instance.SwitchMenu("ParentalGate");
            ParentalGate parentalGate = go.GetComponent<ParentalGate>();
            parentalGate.listener = ParentalGateResult;
        }
        else
            ParentalGateResult(true);
    }
}
