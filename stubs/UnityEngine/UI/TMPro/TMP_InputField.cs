// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// An editable TextMesh Pro text field. Setting text to a new value raises onValueChanged (the value is
    /// cleaned by the content type and characterLimit) and shows it in textComponent (asterisks for
    /// a password); the placeholder shows while the text is empty. ActivateInputField, Select and a
    /// click focus the field; while focused, the characters of Input.inputString are typed at the
    /// caret (backspace deletes, Return ends a single-line edit, Escape cancels it); leaving the field
    /// raises onEndEdit.
    /// </summary>
    public class TMP_InputField : InputFieldBase<TMP_Text>
    {
        protected override void ShowText(string shown)
        {
            m_TextComponent.text = shown;
        }
    }
}
