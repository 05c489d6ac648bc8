/*
 * Runs a letter-sound trial game: the positioning factory lays the items out in a line, a sound
 * instruction built from the target items is played, and item clicks go to the item behaviour.
 * Start copies module parameters into the factory overrides before the first trial begins.
 * GenerateTrial keeps trialAnimPlaying set from layout until the instruction callback clears it.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;

namespace QuateVia.ingame
{
public class LetterSoundTest : BaseTrialGame
{
    public enum ModuleParams
    {
        [Template(typeof(int))] AllowedWrongItemSelections,
        [Template(typeof(int))] ColumnCount,
        [Template(typeof(int))] RowCount,
        [Template(typeof(float))] ItemSize
    }

    private int allowedWrongItemSelections = 0;

    public int AllowedWrongItemSelections => allowedWrongItemSelections;

    public override GameLevel GetLevelForTesting()
    {
        // For the RattleBug game the named level is tried first; any other game, or a missing
        // level, falls back to a bare level that uses the default sound folder.
        GameLevel level = null;
        if (LaunchConfig.Instance.gameID == GameID.RattleBug)
        {
            level = GameLevels.Instance.GetLevel("ReadAll:Sanojen tunnistustehtävä", true);
        }

        if (level == null)
        {
            level = new GameLevel("LetterSoundTest-Feedback");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
        }
        return level;
    }

    protected override void Start()
    {
        base.Start();

        allowedWrongItemSelections =
            GetModuleParam(ModuleParams.AllowedWrongItemSelections, allowedWrongItemSelections);
        var factory = trialItemFactory as PositioningItemFactory;
        if (factory != null)
        {
            // -1 and 0 are defaults meaning not set; only positive values override the factory's
            // own row count, column count and item size.
            var num = GetModuleParam(ModuleParams.RowCount, -1);
            if (num > 0)
            {
                factory.overridingRowCount = num;
            }

            num = GetModuleParam(ModuleParams.ColumnCount, -1);
            if (num > 0)
            {
                factory.overridingColumnCount = num;
            }

            var fl = GetModuleParam(ModuleParams.ItemSize, 0f);
            if (fl > 0)
            {
                factory.overridingItemSize = fl;
            }
        }

        PlayLevelInstructionsAndStartTrial(0.2f);
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
        var trialItems = activeTrial.Items;

        (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0,
                                                       itemBehaviour.ItemClicked);

        trialBehaviour.trialAnimPlaying = true;

        // When the trial carries no instruction of its own, one is built from the first sound of
        // each target item that has a sound; non-target items are never included.
        if (!activeTrial.HasInstructions())
        {
            var randomSounds = new List<RandomSound>();
            foreach (var trialItem in trialItems)
            {
                if (trialItem.isTarget && trialItem.HasItemSound)
                {
                    randomSounds.Add(trialItem.FirstItemSound);
                }
            }

            activeTrial.AddSoundInstruction(randomSounds);
        }

        PlayTrialInstruction(0f, InstructionsPlayed);

        return trialItems;
    }
    private void InstructionsPlayed(QueuedSound sound)
    {
        trialBehaviour.trialAnimPlaying = false;
    }



}
}
