using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.levelselector;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Picks levels to play next and says what content the player can read.
    /// </summary>
    public interface LevelChooser
    {
        /// <summary>
        /// preferredCount is a target for how many levels to return.
        /// </summary>
        List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels = null);
        //whether it can not read letters like pseudo words, prohibited letters, or sub-analysis of more letters  
        bool CanRead(ContentType content);
        bool CanSkipLevelsAfterTries();
    }
}
