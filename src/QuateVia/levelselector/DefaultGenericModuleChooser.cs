/*
 * Replaces the GENERIC placeholder module of levels with a concrete module taken from each level's
 * possibleGameModules, then applies the level's override settings on top. For a single level the
 * pick is random. For a list, levels are handled from last to first so that no two kept levels
 * share a module, and a level that would repeat a module is dropped from the list.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using QuateVia.levels;
using QuateVia.ingame;

namespace QuateVia.levelselector
{
    public class DefaultGenericModuleChooser : IGenericModuleChooser
    {
        public virtual void ChooseGenericModule(GameLevel level, System.Random random = null)
        {
            if (level.settings.moduleSettings.gameModule == IngameModule.GENERIC)
            {
                IngameModule[] modules = level.settings.moduleSettings.possibleGameModules;
                IngameModule module;
                if (random == null)
                {
                    // Unity's integer Range excludes the maximum, matching random.Next; passing a
                    // System.Random makes the pick repeatable from its seed.
                    module = modules[UnityEngine.Random.Range(0, modules.Length)];
                }
                else
                {
                    module = modules[random.Next(modules.Length)];
                }
                // Override settings are applied after the base settings so that they take
                // precedence over the module's defaults.
                level.settings.SetBaseSettings(module);
                if (level.overrideSettingsRawData != null)
                {
                    level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
                }
            }
        }

        public virtual void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null)
        {
            List<IngameModule> usedModules = new List<IngameModule>();

            // Walking backwards lets RemoveAt drop the current level without shifting the levels
            // not yet visited. Example: fixed modules [A, B, A] keep indexes 2 and 1 and drop
            // index 0.
            for (int pos = availableLevels.Count - 1; pos >= 0; pos--)
            {
                GameLevel level = availableLevels[pos];
                IngameModule module = level.settings.moduleSettings.gameModule;
                if (module == IngameModule.GENERIC)
                {
                    List<IngameModule> modules = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
                    modules.Shuffle();
                    // usedModules is shared across the whole loop, so a generic level only gets a
                    // module that no kept level uses yet. If every option is taken, the level is
                    // dropped.
                    if (!SetRandomModule(level, modules, ref usedModules))
                    {
                        availableLevels.RemoveAt(pos);
                    }
                }
                else
                {
                    if (usedModules.Contains(module))
                    {
                        // We throw these levels away because they use the same module
                        // that is already in use and would create confusion for the player
                        availableLevels.RemoveAt(pos);
                    }
                    else
                    {
                        usedModules.Add(module);
                    }
                }
            }
        }

        public bool SetRandomModule(GameLevel level, List<IngameModule> modules, ref List<IngameModule> usedModules)
        {
            try
            {
                // Walks the shuffled list from the end, takes the first module not yet used, and
                // records it as used.
                for (int pos = modules.Count - 1; pos >= 0; pos--)
                {
                    IngameModule module = modules[pos];
                    if (!usedModules.Contains(module))
                    {
                        usedModules.Add(module);
                        level.settings.SetBaseSettings(module);
                        if (level.overrideSettingsRawData != null)
                        {
                            level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);

                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception during setup is logged and reported as false, which makes
                // ChooseGenericModules drop the level.
                Debug.Log("Exception while assigning random module for level " + level.FullName);
                Debug.LogException(e);
            }
            return false;
        }
    }
}
