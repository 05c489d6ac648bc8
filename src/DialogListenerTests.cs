/*
 * Manual test harness for the menu dialogs, in which each dialog's close callback opens the next
 * one through MenuManager.
 */
using UnityEngine;
using QuateVia;
using QuateVia.ingame;

public class DialogListenerTests : MonoBehaviour 
{
    private int count;

    public void TestMessageDialog()
    {
        count = 0;
        MessageDialogListener();
    }

    void MessageDialogListener()
    {
        if (count > 4)
        {
            Debug.Log("Count: " + count + ", canceling");
            return;
        }

        // Pre-increment numbers the dialogs 1 to 5; closing the fifth calls back with count 5,
        // which exceeds 4 and logs instead.
        MenuManager.Instance.ShowMessageDialog("DialogTest", "Test dialog " + ++count, MessageDialogListener);
    }

    public void TestConfirmDialog()
    {
        count = 0;
        ConfirmDialogListener(true);
    }

    void ConfirmDialogListener(bool result)
    {
        if (result)
        {
            // The chain repeats while the user accepts and ends on the first false result, with no
            // upper limit on count.
            MenuManager.Instance.ShowConfirmDialog("DialogTest", "Continue showing this dialog? " + ++count, ConfirmDialogListener);
        }
    }
}
