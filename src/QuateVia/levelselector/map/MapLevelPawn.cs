/*
 * A map pawn bound to one game level. Activating it logs and starts that level, and its saved
 * progress also records the level's module type.
 */
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class MapLevelPawn : MapSpritePawn
    {
        public GameLevel gameLevel;

        public override void Activate()
        {
            ErrorLog.LogInfo("Starting level " + gameLevel.FullName);
            GameHandler.Instance.StartLevel(gameLevel);
        }

        public override MapLevelProgress.Pawn GetProgressData()
        {
            var progress = base.GetProgressData();
            progress.module = gameLevel.settings.moduleSettings.gameModule;
            return progress;
        }

    }
}
