// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>
    /// A list of options with one chosen. Setting value to a new index (clamped to the options)
    /// raises onValueChanged and shows the option in captionText. The stand-in opens no list.
    /// </summary>
    public class Dropdown : DropdownBase<Text>
    {
        protected override void ShowCaption(string caption)
        {
            m_CaptionText.text = caption;
        }
    }
}
