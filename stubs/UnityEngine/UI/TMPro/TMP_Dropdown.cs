// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A list of options with one chosen. Setting value to a new index (clamped to the options)
    /// raises onValueChanged and shows the option in captionText. The stand-in opens no list.
    /// </summary>
    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void ShowCaption(string caption)
        {
            m_CaptionText.text = caption;
        }
    }
}
