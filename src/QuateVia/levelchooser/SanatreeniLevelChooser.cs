/*
 * Forces writing levels after two long non-writing plays in a row and otherwise defers to the
 * inherited chooser. FindNextPlayLevels inspects the two newest mini logs. GiveWritingLevel still
 * runs the inherited selection, only to learn which streams it picked, and then returns writing
 * levels from those streams.
 */
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Logging;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Implementation of the level chooser for Sanatreeni
    /// </summary>
    internal class SanatreeniLevelChooser : EkapeliAlkuLevelChooser
    {
        public SanatreeniLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName) : base(letterStream, wordStream, fluencyStreamName, auditoryDurationStreamName)
        {
        }

        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            List<ProtoMiniLog> miniLogs = player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            int count = 0;
            // Only the two newest logs are examined, so count reaches 2 only when both have a
            // level time above 20 and neither level name contains "Writing". Fewer than two logs
            // never force a writing level.
            for (int i = miniLogs.Count - 1; i >= 0 && i >= miniLogs.Count - 2; i--)
            {
                ProtoMiniLog log = miniLogs[i];
                float logTime = log.GetLevelTime();
                string levelName = log.levelName;
                if (logTime > 20f && !levelName.Contains("Writing"))
                {
                    count++;
                    if (count >= 2)
                    {
                        return GiveWritingLevel(preferredCount, genericModuleChooser, restrictToLevels);
                    }
                }
            }
            return base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);
        }

        private List<GameLevel> GiveWritingLevel(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            Debug.Log("Forcing a writing level");

            // The inherited picks are used only for their stream names; the levels themselves are
            // not returned.
            List<GameLevel> gamelevels = base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);

            HashSet<string> streamNames = new HashSet<string>();
            foreach (GameLevel level in gamelevels)
            {
                streamNames.Add(level.StreamName);
            }

            IList<GameLevel> levels = new List<GameLevel>();

            GameLevels.Instance.GetLevelList(levels);

            List<GameLevel> forcedWritingLevels = new List<GameLevel>();
            // Every matching writing level is returned, so the size of the list does not follow
            // preferredCount.
            foreach (GameLevel level in levels)
            {
                // When the normal result is empty, every writing level is included.
                if (level.FullName.Contains("Writing") && (streamNames.Contains(level.StreamName) || streamNames.Count == 0))
                {
                    forcedWritingLevels.Add(level.DeepCopy());
                }
            }

            // If none of the picked streams holds a writing level, every level whose full name
            // contains "Writing" is returned instead.
            if (forcedWritingLevels.Count == 0) { 
                // Backup 1 selam ei ole kahta samaa streami
                foreach (GameLevel level in levels)
                {
                    if (level.FullName.Contains("Writing"))
                    {
                        forcedWritingLevels.Add(level.DeepCopy());
                    }
                }
            }

            return forcedWritingLevels;
        }        
    }
}
