/*
 * Groups text display options: letter case defaults to case-sensitive, the flags default to false
 * and the font to null.
 */
using QuateVia.adaptation;

namespace QuateVia.game
{
    public class TextSettings      
    {
        public ItemCase letterCase = ItemCase.CaseSensitive;
        
        public bool showPlayerLetterCaseSetting {get; internal set;}
        public bool showSyllableSetting { get;  internal set; }

        public string defaultFont { get; internal set; }

        public bool allowTextSprites { get; internal set; }
    }
}
