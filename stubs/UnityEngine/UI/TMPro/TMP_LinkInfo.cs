// Stand-in for TextMesh Pro (TMPro): not Unity's code.
namespace TMPro
{
    /// <summary>One &lt;link="id"&gt;…&lt;/link&gt; of a text: its id and the characters it covers.</summary>
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string linkId;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }
    }
}
