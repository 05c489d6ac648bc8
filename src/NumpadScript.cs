/*
 * A keypad that appends each pressed digit to a text display and compares the whole entry with the
 * configured codes. A full match turns the text green and fires that code's event; after the wait
 * it clears the entry and fires the shared reset event. An entry as long as the longest code with
 * no match turns red and is cleared. The number buttons stay disabled during either feedback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System.Text;

public class NumpadScript : MonoBehaviour {
    [System.Serializable]
    public class CodeCorrectEvent : UnityEvent { }

    [System.Serializable]
    public class CodeResetEvent : UnityEvent { }

    [System.Serializable]
    public struct CodeEntry {
        public string code;
        public CodeCorrectEvent codeCorrectEvent;
    }

    public Text text;
    [SerializeField]
    private CodeResetEvent codeResetEvent;

    public CodeEntry[] codes;

    private Button[] buttons;

    void Awake() {
        // Requires a child named NumbersPanel; only the buttons under it are disabled during
        // feedback.
        buttons = transform.Find("NumbersPanel").GetComponentsInChildren<Button>();
    }

    void OnEnable() {
        // Disabling the object mid-feedback ends the coroutine before ResetButtons runs, so the
        // text and buttons are restored here.
        StopAllCoroutines();
        ResetButtons();
    }

    public void NumberPressed(int number) {
        text.text += number;

        // Check for any code matches
        bool codeFound = false;
        // Only read when no code matched, and in that case the loop has visited every entry.
        int largestLength = 0;
        foreach (var codeEntry in codes) {
            // track largest length of all codes, so we can trigger invalid code event later
            if (codeEntry.code.Length > largestLength) {
                largestLength = codeEntry.code.Length;
            }

            // Matching is exact on the whole entry. With codes 12 and 123, typing 1 and 2 fires 12
            // and clears the entry, so 123 is never reached.
            if (text.text == codeEntry.code) {
                codeFound = true;
                StartCoroutine(ResetCode(true));
                codeEntry.codeCorrectEvent.Invoke();
                break;
            }
        }

        // If no code found, and we've exceeded the longest code, invalid code
        if (!codeFound && text.text.Length >= largestLength) {
            // Example: with codes 1234 and 99, the entry 1235 reaches length 4 without a match, so
            // it resets as invalid.
            StartCoroutine(ResetCode(false));
        }
    }

    IEnumerator ResetCode(bool correct) {
        if (correct) {
            text.color = new Color(0, 0.5f, 0);
        }
        else {
            text.color = new Color(0.5f, 0, 0);
        }

        // Disable buttons until reset, to prevent spam, etc.
        foreach (var button in buttons) {
            button.interactable = false;
        }

        // Waits one second through CoroutineUtil.WaitForRealSeconds before restoring the keypad.
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1f));

        ResetButtons();

        if (correct) {
            // Fires only after a correct code, once the display has been cleared and the buttons
            // re-enabled.
            codeResetEvent.Invoke();
        }
    }

    public void ResetButtons() {
        text.color = Color.black;

        foreach (var button in buttons) {
            button.interactable = true;
        }

        text.text = string.Empty;
    }

    [ContextMenu("ListAvailableCheats")]
    public void ListAvailableCheats() {
        StringBuilder builder = new StringBuilder();

        builder.Append("Available codes:");
        foreach (var codeEntry in codes) {
            builder.Append('\n');
            builder.Append(codeEntry.code);
            builder.Append(": ");
            for (int i = 0; i < codeEntry.codeCorrectEvent.GetPersistentEventCount(); ++i) {
                if (i > 0) {
                    builder.Append(", ");
                }

                builder.Append(codeEntry.codeCorrectEvent.GetPersistentMethodName(i));
            }
        }

        Debug.Log(builder.ToString());
    }
}
