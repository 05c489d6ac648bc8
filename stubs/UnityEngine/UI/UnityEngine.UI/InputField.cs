// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>
    /// An editable text field. Setting text to a new value raises onValueChanged (the value is
    /// cleaned by the content type and characterLimit) and shows it in textComponent (asterisks for
    /// a password); the placeholder shows while the text is empty. ActivateInputField, Select and a
    /// click focus the field; while focused, the characters of Input.inputString are typed at the
    /// caret (backspace deletes, Return ends a single-line edit, Escape cancels it); leaving the field
    /// raises onEndEdit.
    /// </summary>
    public class InputField : InputFieldBase<Text>
    {
        protected override void ShowText(string shown)
        {
            m_TextComponent.text = shown;
        }
    }
}
