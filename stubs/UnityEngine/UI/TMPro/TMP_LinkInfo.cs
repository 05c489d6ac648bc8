// Stand-in for TextMesh Pro (TMPro): not Unity's code.
namespace TMPro
{
    /// <summary>One &lt;link="id"&gt;…&lt;/link&gt; of a text: its id and the characters it covers.</summary>
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string linkId;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }

        /// <summary>The characters the link covers.</summary>
        public string GetLinkText()
        {
            var chars = new char[linkTextLength];
            TMP_CharacterInfo[] info = textComponent.textInfo.characterInfo;
            for (int i = 0; i < linkTextLength && linkTextfirstCharacterIndex + i < info.Length; i++)
            {
                chars[i] = info[linkTextfirstCharacterIndex + i].character;
            }
            return new string(chars);
        }
    }
}
