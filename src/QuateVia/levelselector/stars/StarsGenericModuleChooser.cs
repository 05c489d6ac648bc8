/*
 * Assigns a module to each generic level, walking the list from last to first. The modules of
 * fixed levels and those picked for generic ones build up in a running list. That list is passed
 * to SetRandomModule along with a shuffled copy of the level's candidate modules.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.stars
{
    /// <summary>
    /// Generic module chooser that sets a random module for every generic level.
    /// </summary>
    public class StarsGenericModuleChooser : DefaultGenericModuleChooser
    {
        public override void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null)
        {
            List<IngameModule> chosenModules = new List<IngameModule>();
            for (int i = availableLevels.Count - 1; i >= 0; i--)
            {
                GameLevel level = availableLevels[i];
                IngameModule levelModule = level.settings.moduleSettings.gameModule;
                if(levelModule == IngameModule.GENERIC)
                {
                    List<IngameModule> possibleGenericModules = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
                    // random may be null and is passed on unchanged to Shuffle.
                    possibleGenericModules.Shuffle(random);

                    // If the choice reports failure, the running list is cleared and the same
                    // shuffled candidates are tried once more.
                    if (!SetRandomModule(level, possibleGenericModules, ref chosenModules))
                    {
                        chosenModules.Clear();
                        SetRandomModule(level, possibleGenericModules, ref chosenModules);
                    }
                }
                else
                {
                    chosenModules.Add(levelModule);
                }
            }
        }
    }
}
