// Stand-in for TextMesh Pro (TMPro): not Unity's code.
namespace TMPro
{
    /// <summary>One word (a run of letters and digits) of a laid-out text.</summary>
    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;

        /// <summary>The word's characters.</summary>
        public string GetWord()
        {
            var chars = new char[characterCount];
            TMP_CharacterInfo[] info = textComponent.textInfo.characterInfo;
            for (int i = 0; i < characterCount && firstCharacterIndex + i < info.Length; i++)
            {
                chars[i] = info[firstCharacterIndex + i].character;
            }
            return new string(chars);
        }
    }
}
